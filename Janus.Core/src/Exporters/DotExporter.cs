/*
 * Renders lists of dependencies, projects or solutions as a directed Graphviz DOT graph using
 * GiGraph, and can also write the DOT text to a file. ExportData picks a builder by the runtime
 * type of the list. The project and solution builders add their own nodes, then gather linked
 * dependencies plus the nodes and edges Utils.GetUniqueNodesAndEdges reaches from them into hash
 * sets. They pass these to AddDependenciesToGraph, which draws the nodes and edges and sets
 * tooltips and colours from annotations. Dependency nodes are keyed by Id joined to Version, and
 * every edge into them builds that same key so the graph connects. Outcomes and errors come back
 * in an ExportResult.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Janus.Core.Enums;
using Janus.Core.Interfaces;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using ExportResult = Janus.Core.Models.Results.ExportResult;
using Janus.Core.Utils;
using GiGraph.Dot.Entities.Graphs;
using GiGraph.Dot.Extensions;
using GiGraph.Dot.Entities.Nodes;
using GiGraph.Dot.Types.Nodes;
using GiGraph.Dot.Entities.Edges;

namespace Janus.Core.Exporters
{
    public class DotExporter : IExporter
    {
        /// <summary>
        /// Created lazily by Instance; the private constructor makes Instance the only way to get
        /// an exporter.
        /// </summary>
        private static DotExporter _instance;

        public static DotExporter Instance {
            get {
                if (_instance == null)
                {
                    _instance = new DotExporter();
                }
                return _instance;
            }
        }

        private DotExporter()
        {

        }

        /// <summary>
        /// Builds DOT text for the data and, when outPath is not null, writes it there too. The
        /// pattern switch accepts only List&lt;DependencyItem&gt;, List&lt;ProjectItem&gt; or
        /// List&lt;SolutionItem&gt; (or subclasses of those lists). Any other type ends with an
        /// error and no output.
        /// </summary>
        public ExportResult ExportData<T>(T dataToExport, string outPath = null)
        {
            var exportRes = new ExportResult();
            GenericResult<DotGraph> procRes = null;

            // A new graph is made on every call, so nodes and edges never carry over between
            // exports.
            var graph = new DotGraph(directed: true);

            switch (dataToExport)
            {
                case List<DependencyItem> dependencies:
                    procRes = ProcessDependenciesGraph(dependencies, graph);
                    break;
                case List<ProjectItem> projects:
                    procRes = ProcessProjectsGraph(projects, graph);
                    break;
                case List<SolutionItem> solutions:
                    procRes = ProcessSolutionsGraph(solutions, graph);
                    break;
                default:
                    exportRes.OperationSuccessful = false;
                    exportRes.Errors.Add($"Unknown datatype for dot conversion! (Datatype: {dataToExport.GetType()})");
                    return exportRes;
            }

            if (procRes == null)
            {
                exportRes.OperationSuccessful = false;
                exportRes.Errors.Add($"Conversion to dot format returned no result! (Datatype: {dataToExport.GetType()})");
                return exportRes;
            }

            if (!procRes.OperationSuccessful)
            {
                exportRes.OperationSuccessful = false;
                // The builder's error list is handed on as it is, not copied item by item.
                exportRes.Errors = procRes.Errors;
                return exportRes;
            }

            if (procRes.Result == null)
            {
                exportRes.OperationSuccessful = false;
                exportRes.Errors.Add($"Dot graph export object is null! (Datatype: {dataToExport.GetType()})");
                return exportRes;
            }

            // Build turns the graph into DOT text. It is stored before the file write, so
            // ExportData still holds the text even if writing fails below.
            exportRes.ExportData = procRes.Result.Build();
            if (outPath != null)
            {
                try
                {
                    // Exceptions from writing, such as a bad path or denied access, are caught and
                    // reported as an error message instead of propagating.
                    File.WriteAllText(outPath, exportRes.ExportData);
                    exportRes.ExportPath = outPath;
                    exportRes.ExportedToFile = true;
                }
                catch (Exception e)
                {
                    exportRes.OperationSuccessful = false;
                    exportRes.Errors.Add(e.Message);
                    return exportRes;
                }
            }
            else
            {
                exportRes.ExportedToFile = false;
            }
            exportRes.OperationSuccessful = true;
            return exportRes;
        }

        /// <summary>
        /// includeRoot is true here, so the list's own items become nodes as well, not only the
        /// items reached from them.
        /// </summary>
        private GenericResult<DotGraph> ProcessDependenciesGraph(List<DependencyItem> dependencies, DotGraph graph)
        {
            var result = new GenericResult<DotGraph>();

            var processRes = ProcessDependencies(dependencies, true);
            AddDependenciesToGraph(graph, processRes.Item1, processRes.Item2);

            result.OperationSuccessful = true;
            result.Result = graph;

            return result;
        }

        /// <summary>
        /// Merges each top-level dependency (when includeRoot is set) with the nodes and edges
        /// found from it into hash sets. A dependency reached from several roots is then drawn
        /// once, as far as the item types' equality treats the copies as the same. Item1 holds the
        /// nodes and Item2 the edges.
        /// </summary>
        private Tuple<List<DependencyItem>, List<DependencyEdge>> ProcessDependencies(
            List<DependencyItem> dependencies,
            bool includeRoot = false
            )
        {

            var deps = new HashSet<DependencyItem>();
            var edges = new HashSet<DependencyEdge>();

            foreach (var dependency in dependencies)
            {
                if (includeRoot)
                {
                    deps.Add(dependency);
                }

                var uniqueDepsAndEdges = Utils.Utils.GetUniqueNodesAndEdges(dependency);
                uniqueDepsAndEdges.Item1.ForEach(x => deps.Add(x));
                uniqueDepsAndEdges.Item2.ForEach(x => edges.Add(x));
            }
            return Tuple.Create(deps.ToList(), edges.ToList());
        }

        /// <summary>
        /// Adds one rectangle per dependency and one edge per dependency edge. Colour follows the
        /// most severe annotation: any Err gives red, otherwise any Warn gives yellow, otherwise
        /// any Info gives blue. With no annotations the library default applies. For example, a
        /// node annotated Info and Warn turns yellow.
        /// </summary>
        private void AddDependenciesToGraph(DotGraph graph, List<DependencyItem> deps, List<DependencyEdge> edges)
        {
            foreach (var dep in deps)
            {
                // The label shows Id and Version on two lines. The node key below joins the same
                // two strings with no separator: Id "Foo" and Version "1.2" give key "Foo1.2".
                string graphNodeLabel = dep.Id + "\n" + dep.Version;
                string graphToolTip = "Id:         " + dep.Id +
                    "\nVersion:    " + dep.Version +
                    "\nLicense:    " + dep.License +
                    "\nSummary:    " + dep.Summary +
                    "\nLink:       " + dep.Link + "\n";

                var errMark = false;
                var warnMark = false;
                var infoMark = false;
                // The annotation header is written only when there is at least one annotation, so
                // an unannotated node gets just the five property lines.
                if (dep.AnnotationInfo.Count > 0)
                {
                    graphToolTip += "Annotations (one per line):     \n";
                    foreach (var annotationInfo in dep.AnnotationInfo)
                    {
                        if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Err)
                        {
                            errMark = true;
                        }
                        else if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Warn)
                        {
                            warnMark = true;
                        }
                        else if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Info)
                        {
                            infoMark = true;
                        }
                        graphToolTip += " - " + annotationInfo.ToString() + "\n";
                    }
                }

                // Edges here and in the other builders must build exactly this Id-plus-Version
                // string to attach to this node.
                graph.Nodes.Add(dep.Id + dep.Version, node =>
                {
                    node.Label = graphNodeLabel;
                    node.Shape = DotNodeShape.Rectangle;
                    node.Tooltip = graphToolTip;
                    if (errMark)
                    {
                        node.Color = Color.Red;
                    }
                    else if (warnMark)
                    {
                        node.Color = Color.Yellow;
                    }
                    else if (infoMark)
                    {
                        node.Color = Color.Blue;
                    }
                });
        }
            foreach (var edge in edges)
            {
                // A missing required-versions text becomes an empty label rather than null.
                string graphEdgeLabel = edge.RequiredVersionsText ?? "";
                // The tooltip names both ends by their node keys, then lists annotations the same
                // way node tooltips do.
                string graphToolTip = edge.Parent.Id + edge.Parent.Version + "->" +
                    edge.Link.Id + edge.Link.Version + "\n";

                var errMark = false;
                var warnMark = false;
                var infoMark = false;
                if (edge.AnnotationInfo.Count > 0)
                {
                    graphToolTip += "Annotations (one per line):     \n";
                    foreach (var annotationInfo in edge.AnnotationInfo)
                    {
                        if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Err)
                        {
                            errMark = true;
                        }
                        else if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Warn)
                        {
                            warnMark = true;
                        }
                        else if (annotationInfo.InformationType == AnnotationInfoItem.InformationLevel.Info)
                        {
                            infoMark = true;
                        }
                        graphToolTip += " - " + annotationInfo.ToString() + "\n";
                    }
                }

                // Both ends are given as node keys built like the node ids above, so the edge
                // joins the drawn dependency nodes.
                graph.Edges.Add(edge.Parent.Id + edge.Parent.Version, (edge.Link.Id + edge.Link.Version), graphEdge =>
                {
                    graphEdge.Label = graphEdgeLabel;
                    graphEdge.Tooltip = graphToolTip;
                    if (errMark)
                    {
                        graphEdge.Color = Color.Red;
                    }
                    else if (warnMark)
                    {
                        graphEdge.Color = Color.Yellow;
                    }
                    else if (infoMark)
                    {
                        graphEdge.Color = Color.Blue;
                    }
                });
            }
        }

        /// <summary>
        /// Adds a folder node per project, keyed by its name or by "" when the name is null, and
        /// links each project to the dependencies it references directly. Everything reachable from
        /// those dependencies is pulled in as well. Dependency nodes are drawn only after all
        /// projects are walked, so a dependency shared by several projects appears once.
        /// </summary>
        private GenericResult<DotGraph> ProcessProjectsGraph(List<ProjectItem> projects, DotGraph graph)
        {
            var result = new GenericResult<DotGraph>();

            var deps = new HashSet<DependencyItem>();
            var edges = new HashSet<DependencyEdge>();
            var projGraphEdges = new List<DotEdge>();
            foreach (var project in projects)
            {
                graph.Nodes.Add(project.Name ?? "", node =>
                {
                    node.Label = project.Name ?? "";
                    node.Shape = DotNodeShape.Folder;
                });
                foreach (var projDep in project.Dependencies)
                {
                    // A project dependency without a resolved Link is skipped entirely: no node,
                    // no edge and no traversal.
                    if (projDep.Link != null)
                    {
                        var dep = projDep.Link;
                        deps.Add(dep);
                        // Project-to-dependency edges are collected here and added later, labelled
                        // with the required-versions text. The target key is Id plus Version,
                        // matching AddDependenciesToGraph.
                        projGraphEdges.Add(new DotEdge((project.Name ?? ""), (dep.Id + dep.Version)) { Label = projDep.RequiredVersionsText });

                        var uniqueDepsAndEdges = Utils.Utils.GetUniqueNodesAndEdges(dep);
                        uniqueDepsAndEdges.Item1.ForEach(x => deps.Add(x));
                        uniqueDepsAndEdges.Item2.ForEach(x => edges.Add(x));
                    }
                }
            }

            AddDependenciesToGraph(graph,
                deps.ToList(), edges.ToList());

            foreach (var graphProjEdge in projGraphEdges)
            {
                graph.Edges.Add(graphProjEdge);
            }

            result.OperationSuccessful = true;
            result.Result = graph;

            return result;
        }

        /// <summary>
        /// Works like ProcessProjectsGraph with one more level. It adds a tab node per solution and
        /// an edge from each solution to each linked project, then draws project nodes and
        /// dependencies as before. The projs set gives a project shared by several solutions one
        /// node and one dependency walk, while each solution still gets its own edge to it.
        /// </summary>
        private GenericResult<DotGraph> ProcessSolutionsGraph(List<SolutionItem> solutions, DotGraph graph)
        {
            var result = new GenericResult<DotGraph>();

            var deps = new HashSet<DependencyItem>();
            var edges = new HashSet<DependencyEdge>();
            var projs = new HashSet<ProjectItem>();
            var solutionGraphEdges = new List<DotEdge>();
            var projectGraphEdges = new List<DotEdge>();
            foreach (var solution in solutions)
            {
                graph.Nodes.Add(solution.Name ?? "", node =>
                {
                    node.Label = solution.Name ?? "";
                    node.Shape = DotNodeShape.Tab;
                });
                foreach (var solutionProject in solution.Projects)
                {
                    var project = solutionProject.Link;
                    // A solution entry whose Link is null adds nothing.
                    if (project == null)
                    {
                        continue;
                    }
                    else
                    {
                        // The solution edge is recorded before the duplicate check below. If two
                        // solutions both contain project P, there are two solution edges but only
                        // one P node.
                        solutionGraphEdges.Add(new DotEdge((solution.Name ?? ""), (project.Name ?? "")));
                    }
                    // A project already handled under an earlier solution already has its node,
                    // project edges and dependencies collected.
                    if (projs.Contains(project)) continue;
                    projs.Add(project);
                    graph.Nodes.Add(project.Name ?? "", node =>
                    {
                        node.Label = project.Name ?? "";
                        node.Shape = DotNodeShape.Folder;
                    });
                    foreach (var projDep in project.Dependencies)
                    {
                        if (projDep.Link != null)
                        {
                            var dep = projDep.Link;
                            deps.Add(dep);
                            projectGraphEdges.Add(new DotEdge((project.Name ?? ""), (dep.Id + dep.Version)) { Label = projDep.RequiredVersionsText });

                            var uniqueDepsAndEdges = Utils.Utils.GetUniqueNodesAndEdges(dep);
                            uniqueDepsAndEdges.Item1.ForEach(x => deps.Add(x));
                            uniqueDepsAndEdges.Item2.ForEach(x => edges.Add(x));
                        }
                    }
                }
            }

            // Dependency nodes and edges are added first, then project edges, then solution edges.
            AddDependenciesToGraph(graph,
                deps.ToList(), edges.ToList());

            foreach (var graphProjEdge in projectGraphEdges)
            {
                graph.Edges.Add(graphProjEdge);
            }
            foreach (var graphSolutionEdge in solutionGraphEdges)
            {
                graph.Edges.Add(graphSolutionEdge);
            }

            result.OperationSuccessful = true;
            result.Result = graph;

            return result;
        }
    }
}
