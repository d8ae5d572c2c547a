/*
 * Result type that carries a single typed value of T in Result.
 */
namespace Janus.Core.Models.Results
{
    public class GenericResult <T>: BaseResult
    {
        public T Result { get; set; }
    }
}
