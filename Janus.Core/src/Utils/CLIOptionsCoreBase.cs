/*
 * Shared command-line options, read by the CommandLine library from these attributes, that set
 * verbosity, output format and destination.
 */
using CommandLine;
using Janus.Core.Enums;
using System;

namespace Janus.Core.Utils
{
    public class CLIOptionsCoreBase
    {
        [Option('v', "verbose", Required = false, Default = false, HelpText = "Prints all messages to standard output.")]
        public bool Verbose { get; set; }

        /// <summary>
        /// DataWorker maps this value to an exporter; MD only prints a not-implemented notice.
        /// </summary>
        [Option('t', "outputType", Required = false, Default = EOutputType.JSON, HelpText = "Type of the output data. Supported types: \"JSON\", \"MD\", \"DOT\", \"Text\"")]
        public EOutputType OutputType { get; set; }

        [Option('o', "outputFile", Required = false, Default = null, HelpText = "Path to the output file")]
        public string OutputFile { get; set; }

        [Option("onlyAnnotated", Required = false, Default = false, HelpText = "Prints only annotated data.")]
        public bool OnlyAnnotated { get; set; }
    }
}
