using Janus.Core.Interfaces;
using System;
using System.Collections.Generic;

namespace Janus.Core.Models
{
    /// <summary>
    /// Node of the package graph. The constructor fills every collection, so loops over them need
    /// no null checks.
    /// </summary>
    public class DependencyItem : IComponentItem, IComparable<DependencyItem>
    {
        public DependencyItem()
        {
            Dependencies = new List<DependencyEdge>();
            AnnotationInfo = new List<AnnotationInfoItem>();
            Authors = new List<string>();
            CustomAttributes = new Dictionary<string, object>();
        }

        /// <summary>
        /// Identifier of the package. Governed by given RegistryType. 
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Name of the package. Logically should be same as Id but i want it to be here for niceness.
        /// </summary>
        public string Name { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// Type of registry this package is from. Can be one of: "NuGet", "Unknown"
        /// </summary>
        public string RegistryType { get; set; }

        /// <summary>
        /// Author of the package, if possible this should be the team.
        /// </summary>
        public IList<string> Authors { get; set; }


        public string License { get; set; }

        /// <summary>
        /// Link to where the license is stored.
        /// </summary>
        public string LicenseLink { get; set; }


        /// <summary>
        /// Short description of the package.
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Long description of the package.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Link to where this particular package is stored.
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Link directly to the package file, not always available, mostly used with analysis.
        /// </summary>
        public string PackageDownloadLink { get; set; }

        /// <summary>
        /// Link to the source code, not always available, mostly used with local program analysis.
        /// </summary>
        public string SourceCodeLink { get; set; }

        public IList<AnnotationInfoItem> AnnotationInfo { get; set; }

        /// <summary>
        /// Custom attributes.
        /// This exists mainly for some custom complex loader/analyzer combinations which can't be supported with generalization (used the same way as CustomProperties is used in dnlib)
        /// </summary>
        public IDictionary<string, object> CustomAttributes { get; set; }

        /// <summary>
        /// Direct dependencies of this project on other packages.
        /// There might be more dependencies than direct dependencies. For example, combining multiple files/sources
        /// into single dependency - for example DependencyItem for Python can combine multiple requirements.txt/ local pip analysis
        /// or PipFile/PythonExecutableAnalysis as such.
        /// </summary>
        public IList<DependencyEdge> Dependencies { get; set; }

        /// <summary>
        /// Renders this item and its subtree as ASCII tree text. indent is the prefix built up by
        /// the callers, last selects the branch glyph, and edgeInfo is shown in brackets after the
        /// item.
        /// </summary>
        public string PrintPretty(string indent, bool last, string edgeInfo = "")
        {
            var word = "";
            // A null indent is treated as empty at the root.
            if (indent != null)
                word += indent;
            // Children of the last sibling get a blank column, while the others keep a "| " guide.
            // For example, indent "| " with last true gives the line "| \-" and the child indent
            // "|   ".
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
            if (edgeInfo != null && edgeInfo != "")
            {
                word += " (" + edgeInfo + ")";
            }
            word += "\n";

            // Annotations are printed under the item at the child indent, before the children.
            foreach (var info in AnnotationInfo)
            {
                word += indent + "|---:" + info + "\n";
            }

            // Recursion follows Dependencies with no visited set, so a node shared by several
            // parents is printed once under each of them.
            for (int i = 0; i < Dependencies.Count; i++)
            {
                // The text on the edge is its version limits, so each child shows the constraint
                // its parent places on it.
                word += Dependencies[i].Link.PrintPretty(indent, i == Dependencies.Count - 1, Dependencies[i].RequiredVersionsText);
            }

            return word;
        }

        /// <summary>
        /// Used as the label of each line in PrintPretty.
        /// </summary>
        public override string ToString()
        {
            return $"Id: {Id}, Name: {Name}, Version: {Version}, Direct dependencies: {Dependencies.Count}";
        }

        /// <summary>
        /// Orders items by Id, then by Version, both compared as ordinal text.
        /// </summary>
        public int CompareTo(DependencyItem other)
        {
            if (other == null)
                return 1;
            var byId = string.CompareOrdinal(Id, other.Id);
            return byId != 0 ? byId : string.CompareOrdinal(Version, other.Version);
        }
    }
}
