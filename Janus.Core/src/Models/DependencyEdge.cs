using System;
using System.Collections.Generic;

namespace Janus.Core.Models
{
    /// <summary>
    /// Edge from Parent to Link, carrying the version constraints that Parent places on Link.
    /// </summary>
    public class DependencyEdge : GraphEdge<DependencyItem>
    {
        public DependencyEdge() : base()
        {
            VersionLimits = new List<VersionLimit>();
        }

        /// <summary>
        /// If the version limit is padded, this describes what this
        /// package wants versions for.
        /// </summary>
        public IList<VersionLimit> VersionLimits { get; set; }

        /// <summary>
        /// Joins the limits with ", ", for example "&gt;=1.0, &lt;2.0". Returns an empty string
        /// when there are no limits, so PrintPretty adds no brackets.
        /// </summary>
        public string RequiredVersionsText
        {
            get
            {
                if (VersionLimits.Count == 0)
                    return "";
                return String.Join(", ", VersionLimits);
            }
        }
    }
}
