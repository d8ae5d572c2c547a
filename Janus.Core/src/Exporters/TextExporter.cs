/*
 * Renders lists of dependencies, projects or solutions as text by joining each item's PrintPretty
 * output, and can also write that text to a file. Any other data type fails with an error. File
 * write errors are caught and returned in the ExportResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Janus.Core.Interfaces;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using ExportResult = Janus.Core.Models.Results.ExportResult;

namespace Janus.Core.Exporters
{
    public class TextExporter : IExporter
    {
        private static TextExporter _instance;

        public static TextExporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TextExporter();
                }
                return _instance;
            }
        }

        private TextExporter()
        {
                
        }

        public ExportResult ExportData<T>(T dataToExport, string outPath = null)
        {
            var exportRes = new ExportResult();

            // Only List<DependencyItem>, List<ProjectItem> or List<SolutionItem> are accepted. An
            // empty list still matches and simply appends nothing.
            switch (dataToExport)
            {
                case List<DependencyItem> dependencies:
                    foreach (var dependency in dependencies)
                    {
                        // Each top-level item is printed with an empty indent and last set to
                        // true, so each starts its own tree. Outputs are joined with no separator
                        // beyond what PrintPretty returns.
                        exportRes.ExportData += dependency.PrintPretty("", true);
                    }
                    break;
                case List<ProjectItem> projects:
                    foreach (var project in projects)
                    {
                        exportRes.ExportData += project.PrintPretty("", true);
                    }
                    break;
                case List<SolutionItem> solutions:
                    foreach (var solution in solutions)
                    {
                        exportRes.ExportData += solution.PrintPretty("", true);
                    }
                    break;
                default:
                    exportRes.OperationSuccessful = false;
                    exportRes.Errors.Add($"Unknown datatype for text conversion! (Datatype: {dataToExport.GetType()})");
                    return exportRes;
            }

            // On a write failure the rendered text stays in ExportData, but OperationSuccessful is
            // false.
            if (outPath != null)
            {
                try
                {
                    File.WriteAllText(outPath, exportRes.ExportData);
                    exportRes.ExportPath = outPath;
                    exportRes.ExportedToFile = true;
                }
                catch (Exception e)
                {
                    exportRes.OperationSuccessful = false;
                    exportRes.Errors.Add(e.Message);
                    return exportRes;
                }
            }
            else
            {
                exportRes.ExportedToFile = false;
            }
            exportRes.OperationSuccessful = true;
            return exportRes;
        }
    }
}
