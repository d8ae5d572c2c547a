/*
 * Holds the format version that JsonImporter checks imported wrappers against.
 */
using System;

namespace Janus.Core
{
    public class Consts
    {
        public static Version UniversalDataFormatVersion { get; } = new Version(0, 1, 0, 0);
    }
}
