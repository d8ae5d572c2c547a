/*
 * Sends data to the exporter that matches the chosen output type and reports the outcome on the
 * console.
 */
using Janus.Core.Exporters;
using Janus.Core.Models.Results;
using Janus.Core.Utils;
using System;

namespace Janus.Core.Utils
{
    public static class DataWorker
    {
        /// <summary>
        /// Returns true only when an exporter ran and reported success. MD and unknown types write
        /// a message to standard error and return false without exporting anything.
        /// </summary>
        public static bool Print<T>(T dataToPrint, CLIOptionsCoreBase options)
        {
            switch (options.OutputType)
            {
                case Enums.EOutputType.JSON:
                    ExportResult jsonResult = JsonExporter.Instance.ExportData<T>(dataToPrint, options.OutputFile);
                    return ProcessExportResult(jsonResult);
                
                case Enums.EOutputType.MD:
                    System.Console.Error.WriteLine("MD Export not implemented!");
                    break;

                case Enums.EOutputType.DOT:
                    ExportResult dotResult = DotExporter.Instance.ExportData<T>(dataToPrint, options.OutputFile);
                    return ProcessExportResult(dotResult);

                case Enums.EOutputType.Text:
                    ExportResult textResult = TextExporter.Instance.ExportData<T>(dataToPrint, options.OutputFile);
                    return ProcessExportResult(textResult);

                default:
                    System.Console.Error.WriteLine($"Unknown option to print, \"{options.OutputType}\" not implemented!");
                    break;
            }
            return false;
        }

        /// <summary>
        /// On success, prints ExportData to standard output only when the exporter did not write a
        /// file. On failure, it prints a header and every error to standard error and returns
        /// false.
        /// </summary>
        private static bool ProcessExportResult(ExportResult result)
        {
            if(result.OperationSuccessful)
            {
                if (!result.ExportedToFile)
                {
                    System.Console.WriteLine(result.ExportData);
                }
                return true;
            }
            else
            {
                System.Console.Error.WriteLine("Export failed!");
                foreach (var error in result.Errors)
                {
                    System.Console.Error.WriteLine(error);
                }
                return result.OperationSuccessful;
            }
        }
    }
}
