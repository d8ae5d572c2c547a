/*
 * Outcome holding a text report and dependency items, plus the success flag and errors.
 */
using System.Collections.Generic;

namespace Janus.Core.Models.Results
{
    public class AnalysisResult : BaseResult
    {
        public string ResultText { get; set; }
        public IList<DependencyItem> Dependencies { get; set; }
    }
}
