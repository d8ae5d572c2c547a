/*
 * Project node that owns dependency edges and prints itself and its whole dependency tree as
 * indented ASCII lines.
 */
using Janus.Core.Interfaces;
using System.Collections.Generic;
using System.IO;

namespace Janus.Core.Models
{
    public class ProjectItem : IComponentItem
    {
        public ProjectItem()
        {
            Dependencies = new List<DependencyEdge>();
        }
        /// <summary>
        /// Name is set only when the path is an existing file, so "src/App/App.csproj" gives "App",
        /// while a directory or a missing file leaves Name null.
        /// </summary>
        public ProjectItem(string path) : this()
        {
            Path = path;
            if (File.Exists(path))
            {
                Name = System.IO.Path.GetFileNameWithoutExtension(path);
            }
        }

        public string Name { get; set; }
        
        public string Language { get; set; }
        public string LanguageVersion { get; set; }

        public string Path { get; set; }
        public IList<DependencyEdge> Dependencies { get; set; }

        /// <summary>
        /// The last flag picks the "\-" marker with a blank continuation. Otherwise it uses "|-"
        /// and a "| " continuation, so lower siblings keep their vertical bar. A non-empty edgeInfo
        /// is appended in parentheses.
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
            word += ToString();
            if(edgeInfo != null && edgeInfo != "")
            {
                word += " (" + edgeInfo +")";
            }
            word += "\n";
            for (int i = 0; i < Dependencies.Count; i++)
            {
                // Children print with the extended indent, and only the final one is marked last.
                // With indent "" and last false, each child line starts with "| ".
                word += Dependencies[i].Link.PrintPretty(indent, i == Dependencies.Count - 1, Dependencies[i].RequiredVersionsText);
            }

            return word;
        }

        public override string ToString()
        {
            return $"{Name} ({Dependencies.Count} direct dependecies)";
        }
    }
}
