/*
 * Serializes any value as indented JSON and can also write it to a file. The value is wrapped in a
 * DataSerializationWrapper that records the data format version and the value's runtime type name.
 * Errors from serializing or writing are returned in the ExportResult rather than thrown.
 */
using System;
using System.IO;
using Janus.Core.Interfaces;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using ExportResult = Janus.Core.Models.Results.ExportResult;
using Newtonsoft.Json;

namespace Janus.Core.Exporters
{
    public class JsonExporter : IExporter
    {
        private static JsonExporter _instance;

        public static JsonExporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JsonExporter();
                }
                return _instance;
            }
        }

        private JsonExporter()
        {

        }

        public ExportResult ExportData<T>(T dataToExport, string outPath = null)
        {
            var exportRes = new ExportResult();

            var serializeObject = new DataSerializationWrapper();
            serializeObject.Version = Consts.UniversalDataFormatVersion;
            // Holds the runtime type name; for example, List<ProjectItem> gives
            // "System.Collections.Generic.List`1[Janus.Core.Models.ProjectItem]".
            serializeObject.DataType = dataToExport.GetType().ToString();
            serializeObject.Data = dataToExport;

            try
            {
                // PreserveReferencesHandling.Objects gives each object a $id and writes later
                // occurrences as $ref, so an item shared by several parents is written out in full
                // once.
                exportRes.ExportData = JsonConvert.SerializeObject(serializeObject,
                    Formatting.Indented, new JsonSerializerSettings()
                    {
                        PreserveReferencesHandling = PreserveReferencesHandling.Objects
                    }
                );
            }
            catch (Exception e)
            {
                exportRes.OperationSuccessful = false;
                exportRes.Errors.Add(e.Message);
                return exportRes;
            }

            // A serialization failure returns above, so a file is written only when ExportData
            // holds JSON.
            if (outPath != null)
            {
                try {
                    File.WriteAllText(outPath, exportRes.ExportData);
                    exportRes.ExportPath = outPath;
                    exportRes.ExportedToFile = true;
                }
                catch (Exception e)
                {
                    // On a write failure the JSON stays in ExportData, but OperationSuccessful is
                    // false.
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
