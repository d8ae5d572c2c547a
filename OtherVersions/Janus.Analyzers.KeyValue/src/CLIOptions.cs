/*
 * Defines the command-line options for the key-value analyzer: the shared analyzer options plus a
 * repeatable searchPatterns (-s) option.
 */
using System.Collections.Generic;
using CommandLine;
using Janus.Core.Utils;

namespace Janus.Analyzers.KeyValue
{
    public class CLIOptions : CLIOptionsAnalyzersBase
    {
        [Option('s', "searchPatterns", HelpText = "Search pattern to be performed on the given data. Search using \"Key=Value\", where Key= Property name, Value= Property value. Example: License=MIT")]
        public IEnumerable<string> SearchPatterns { get; set; }
    }
}
