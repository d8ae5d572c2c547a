/*
 * Extends the shared success-and-errors result with analysis text and dependency items.
 */
using System.Collections.Generic;
using Janus.Core.Models.Results;

namespace Janus.Core.Models
{
    public class AnalysisResult : GenericResult
    {
        public string ResultText { get; set; }
        public IList<DependencyItem> Dependencies { get; set; }
    }
}
