/*
 * Shared contract of the JSON, DOT and text exporters: render the data, and write to outPath when
 * given.
 */
using Janus.Core.Exporters;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using ExportResult = Janus.Core.Models.Results.ExportResult;

namespace Janus.Core.Interfaces
{
    public interface IExporter
    {
        ExportResult ExportData<T>(T dataToExport, string outPath=null);
    }
}
