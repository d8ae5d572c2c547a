/*
 * Shared success-and-errors result extended with a single imported project item.
 */
using Janus.Core.Models;
using Janus.Core.Models.Results;

namespace Janus.Core.Models.Results
{
    public class ImportProjectResult : GenericResult
    {
        public ProjectItem Result { get; set; }
    }
}
