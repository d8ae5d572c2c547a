// Stand-in for the GiGraph.Dot library, which no package registry here serves. It holds only the
// members that Janus.Core's DotExporter calls, and Build() writes the graph as Graphviz DOT text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using GiGraph.Dot.Entities.Edges;
using GiGraph.Dot.Entities.Graphs;
using GiGraph.Dot.Entities.Nodes;
using GiGraph.Dot.Types.Nodes;

namespace GiGraph.Dot.Types.Nodes
{
    public enum DotNodeShape
    {
        Rectangle,
        Folder,
        Tab
    }
}

namespace GiGraph.Dot.Entities.Nodes
{
    public class DotNode
    {
        public DotNode(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public string Label { get; set; }
        public string Tooltip { get; set; }
        public DotNodeShape? Shape { get; set; }
        public Color? Color { get; set; }
    }

    public class DotNodeCollection : List<DotNode>
    {
        public DotNode Add(string id, Action<DotNode> init = null)
        {
            var node = new DotNode(id);
            init?.Invoke(node);
            Add(node);
            return node;
        }
    }
}

namespace GiGraph.Dot.Entities.Edges
{
    public class DotEdge
    {
        public DotEdge(string tail, string head)
        {
            Tail = tail;
            Head = head;
        }

        public string Tail { get; }
        public string Head { get; }
        public string Label { get; set; }
        public string Tooltip { get; set; }
        public Color? Color { get; set; }
    }

    public class DotEdgeCollection : List<DotEdge>
    {
        public DotEdge Add(string tail, string head, Action<DotEdge> init = null)
        {
            var edge = new DotEdge(tail, head);
            init?.Invoke(edge);
            Add(edge);
            return edge;
        }
    }
}

namespace GiGraph.Dot.Entities.Graphs
{
    public class DotGraph
    {
        public DotGraph(bool directed = false)
        {
            Directed = directed;
        }

        public bool Directed { get; }
        public DotNodeCollection Nodes { get; } = new DotNodeCollection();
        public DotEdgeCollection Edges { get; } = new DotEdgeCollection();
    }
}

namespace GiGraph.Dot.Extensions
{
    public static class DotGraphExtensions
    {
        /// <summary>
        /// Writes the graph as DOT text: every node, then every edge, each with its attributes.
        /// </summary>
        public static string Build(this DotGraph graph)
        {
            var text = new StringBuilder(graph.Directed ? "digraph {\n" : "graph {\n");
            foreach (var node in graph.Nodes)
            {
                text.Append("    " + Quote(node.Id) + Attributes(node.Label, node.Tooltip, node.Color,
                    node.Shape?.ToString().ToLowerInvariant()) + ";\n");
            }
            foreach (var edge in graph.Edges)
            {
                text.Append("    " + Quote(edge.Tail) + (graph.Directed ? " -> " : " -- ") + Quote(edge.Head) +
                    Attributes(edge.Label, edge.Tooltip, edge.Color, null) + ";\n");
            }
            return text.Append("}\n").ToString();
        }

        private static string Attributes(string label, string tooltip, Color? color, string shape)
        {
            var attributes = new List<string>();
            if (label != null) attributes.Add("label=" + Quote(label));
            if (tooltip != null) attributes.Add("tooltip=" + Quote(tooltip));
            if (shape != null) attributes.Add("shape=" + shape);
            if (color is Color c) attributes.Add($"color=\"#{c.R:X2}{c.G:X2}{c.B:X2}\"");
            return attributes.Any() ? " [" + string.Join(", ", attributes) + "]" : "";
        }

        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"")
                .Replace("\r", "").Replace("\n", "\\n") + "\"";
        }
    }
}
