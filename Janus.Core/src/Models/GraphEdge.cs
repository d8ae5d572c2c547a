/*
 * Generic edge between nodes of type T. Link holds the node that the printing and traversal code
 * follows. Both collections start empty instead of null.
 */
using System.Collections.Generic;

namespace Janus.Core.Models
{
    public class GraphEdge<T>
    {
        public GraphEdge()
        {
            AnnotationInfo = new List<AnnotationInfoItem>();
            CustomAttributes = new Dictionary<string, object>();
        }

        public IList<AnnotationInfoItem> AnnotationInfo { get; set; }
        public IDictionary<string, object> CustomAttributes { get; set; }
        public T Parent { get; set; }
        public T Link { get; set; }
    }
}
