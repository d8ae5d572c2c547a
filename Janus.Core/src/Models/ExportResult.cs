/*
 * Extends the shared success-and-errors result with one export path string.
 */
using Janus.Core.Models.Results;

namespace Janus.Core.Models
{
    public class ExportResult : GenericResult
    {
        public string ExportPath { get; set; }
    }
}
