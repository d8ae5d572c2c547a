/*
 * Reads a DataSerializationWrapper, the type JsonExporter serializes, from a file, a reader or a
 * string, optionally skipping validation. ImportData then extracts typed data from a wrapper.
 */
using System.IO;
using Janus.Core.Models;
using Janus.Core.Models.Results;

namespace Janus.Core.Interfaces
{
    public interface IImporter
    {
        public ImportResult<DataSerializationWrapper> ImportWrapperFromFile(string filePath, bool skipValidation=false);
        public ImportResult<DataSerializationWrapper> ImportWrapperFromStream(TextReader stream, bool skipValidation=false);
        public ImportResult<DataSerializationWrapper> ImportWrapperFromString(string jsonData, bool skipValidation=false);
        public ImportResult<T> ImportData<T>(DataSerializationWrapper dataWrapper);
    }
}
