/*
 * Reads a DataSerializationWrapper from a file, a TextReader or a string, and then turns its Data
 * payload into a caller-chosen type. The file and reader entry points only fetch text and pass it
 * to ImportWrapperFromString. That method deserializes the wrapper and, unless told to skip it,
 * checks the wrapper version against Consts.UniversalDataFormatVersion. Callers import the wrapper
 * first and then hand it to ImportData<T>. Every exception raised inside the import methods is
 * caught and reported through the result's OperationSuccessful flag and Errors list.
 */
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Core.Interfaces;
using System;
using System.IO;
using Newtonsoft.Json;

namespace Janus.Core.Importers
{
    public class JsonImporter : IImporter
    {
        /// <summary>
        /// The getter creates the shared instance on first access, and the private constructor
        /// stops other code from making more.
        /// </summary>
        private static JsonImporter _instance;

        private JsonImporter() { }
        public static JsonImporter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new JsonImporter();
                }

                return _instance;
            }
        }

        public ImportResult<DataSerializationWrapper> ImportWrapperFromFile(string filePath, bool skipValidation = false)
        {
            var result = new ImportResult<DataSerializationWrapper>();

            string jsonData = null;
            try
            {
                // A missing file or an access failure ends the import here with the exception
                // message, before any deserialization.
                jsonData = File.ReadAllText(filePath);
            }
            catch (Exception e)
            {
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
                return result;
            }

            // On success the local result is dropped; validation and its error reporting happen in
            // the string overload.
            return ImportWrapperFromString(jsonData, skipValidation);
        }

        public ImportResult<DataSerializationWrapper> ImportWrapperFromStream(TextReader stream, bool skipValidation = false)
        {
            var result = new ImportResult<DataSerializationWrapper>();

            string jsonData = "";
            try
            {
                // Reads the reader through to its end, so the caller's reader is consumed even if
                // parsing later fails.
                jsonData = stream.ReadToEnd();
            }
            catch (Exception e)
            {
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
                return result;
            }

            return ImportWrapperFromString(jsonData, skipValidation);
        }

        public ImportResult<DataSerializationWrapper> ImportWrapperFromString(string jsonData, bool skipValidation = false)
        {
            var result = new ImportResult<DataSerializationWrapper>();

            try
            {
                // Object reference preservation reconnects $id/$ref entries, so a node reached
                // through several edges comes back as one shared object. Because Data is typed
                // object, it stays as an untyped JSON token here.
                result.Result = JsonConvert.DeserializeObject<DataSerializationWrapper>(jsonData, new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                });

                if (!skipValidation)
                {
                    // A null document or a missing Version makes this call throw; the catch below
                    // turns that into an error entry.
                    var validationResult = ValidateWrapperVersion(result.Result.Version);
                    if (!validationResult.OperationSuccessful)
                    {
                        result.OperationSuccessful = false;
                        // The error list is replaced by the validation's list, and Result still
                        // holds the wrapper that was read.
                        result.Errors = validationResult.Errors;
                        return result;
                    }
                }

                result.OperationSuccessful = true;
            }
            catch (Exception e)
            {
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
                return result;
            }

            return result;
        }

        public ImportResult<T> ImportData<T>(DataSerializationWrapper dataWrapper)
        {
            var result = new ImportResult<T>();

            try
            {
                // ToString re-emits the JSON text of the untyped Data token so it can be parsed
                // again as T. MissingMemberHandling.Error fails the import on any JSON property
                // that T has no member for.
                result.Result = JsonConvert.DeserializeObject<T>(dataWrapper.Data.ToString(), new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    MissingMemberHandling = MissingMemberHandling.Error
                });

                result.OperationSuccessful = true;
            }
            catch (Exception e)
            {
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
                return result;
            }

            return result;
        }

        private BaseResult ValidateWrapperVersion(Version importDataversion)
        {
            var result = new BaseResult();
            var coreVersion = Consts.UniversalDataFormatVersion;

            if (coreVersion.Major > importDataversion.Major)
            {
                result.OperationSuccessful = false;
                result.Errors.Add("ERROR: Unable to import! Currently used core has higher Major version of the DataSerializationWrapper than imported file!");
                return result;
            }
            else if (coreVersion.Major < importDataversion.Major)
            {
                result.OperationSuccessful = false;
                result.Errors.Add("ERROR: Unable to import! Imported file has higher Major version of the DataSerializationWrapper than currently used core!");
                return result;
            }
            else if (coreVersion.Minor < importDataversion.Minor)
            {
                result.OperationSuccessful = false;
                result.Errors.Add("ERROR: Unable to import! Imported file has higher Minor version of the DataSerializationWrapper than currently used core!");
                return result;
            }
            
            result.OperationSuccessful = true;
            return result;
        }
    }
}
