/*
 * Result type returned by JsonImporter, holding the deserialized value in Result.
 */
namespace Janus.Core.Models.Results
{
    public class ImportResult<T> : BaseResult
    {
        public T Result { get; set; }
    }
}
