/*
 * Shared success-and-errors result extended with a single imported solution item.
 */
using Janus.Core.Models;
using Janus.Core.Models.Results;

namespace Janus.Core.Models.Results
{
    public class ImportSolutionResult : GenericResult
    {
        public SolutionItem Result { get; set; }
    }
}
