/*
 * Envelope pairing a format Version and DataType label with untyped Data.
 */
using System;

namespace Janus.Core.Models
{
    public class DataSerializationWrapper
    {
        public Version Version { get; set; }
        public string DataType { get; set; }
        public object Data { get; set; }
    }
}
