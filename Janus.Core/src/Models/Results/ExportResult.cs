/*
 * Export outcome; DataWorker prints ExportData itself when ExportedToFile is false.
 */
namespace Janus.Core.Models.Results
{
    public class ExportResult : BaseResult
    {
        public bool ExportedToFile { get; set; }
        public string ExportPath { get; set; }
        public string ExportData { get; set; }
    }
}
