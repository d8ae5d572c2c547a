/*
 * Declares the command-line options that analyzer tools share on top of the core options: an input
 * data file path and a switch for forcing import.
 */
using CommandLine;
using System;

namespace Janus.Core.Utils
{
    /// <summary>
    /// Base class containing common options for analyzers
    /// </summary>
    public class CLIOptionsAnalyzersBase : CLIOptionsCoreBase
    {
        /// <summary>
        /// Stays null when neither -f nor --dataFile is given.
        /// </summary>
        [Option('f', "dataFile", Default = null, HelpText = "Input data file with universal data format to be processed. (*.json)  If not specified, reads from standard input until EOF.")]
        public string InputFile { get; set; }

        /// <summary>
        /// A bool option acts as a switch, so passing --forceImport sets it true and leaving it out
        /// keeps it false.
        /// </summary>
        [Option("forceImport", Default = false, HelpText = "Forces the import of the data, internally skips the validation and version checking.")]
        public Boolean ForceImport { get; set; }
    }
}
