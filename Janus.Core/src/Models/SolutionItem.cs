/*
 * Solution node grouping ProjectItems through ProjectEdges, printed as the top of the same ASCII
 * tree layout.
 */
using Janus.Core.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace Janus.Core.Models
{
    public class SolutionItem : IComponentItem
    {
        public SolutionItem()
        {
            Projects = new List<ProjectEdge>();
        }
        public SolutionItem(string path) : this()
        {
            Path = path;
            if (File.Exists(path))
            {
                // The prefix marks solutions apart from projects: "Big.sln" yields "Solution-Big",
                // but only when the file exists.
                Name = "Solution-" + System.IO.Path.GetFileNameWithoutExtension(path);
            }
        }
        public string Name { get; set; }
        public string Language { get; set; }
        public string Path { get; set; }
        public IList<ProjectEdge> Projects { get; set; }

        /// <summary>
        /// The edgeInfo argument is ignored, and the solution line never shows extra parenthesised
        /// text.
        /// </summary>
        public string PrintPretty(string indent, bool last, string edgeInfo = "")
        {
            var word = "";
            word += indent;
            if (last)
            {
                word += @"\-";
                indent += "  ";
            }
            else
            {
                word += "|-";
                indent += "| ";
            }
            word += ToString()+"\n";
            for (int i = 0; i < Projects.Count; i++)
            {
                // Projects receive an empty edgeInfo because ProjectEdge carries no version limits
                // to show.
                word += Projects[i].Link.PrintPretty(indent, i == Projects.Count - 1, "");
            }

            return word;
        }

        public override string ToString()
        {
            return $"{Name} ({Projects.Count} projects)";
        }
    }
}
