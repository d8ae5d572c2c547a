/*
 * Result carrying a list of SolutionItem nodes with the flag and errors.
 */
using System.Collections.Generic;

namespace Janus.Core.Models.Results
{
    public class SolutionResult : BaseResult
    {
        public IList<SolutionItem> Result { get; set; }
    }
}
