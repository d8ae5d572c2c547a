/*
 * Declares the analyzer's command-line options, adding a repeatable -s/--searchPatterns list of
 * Key=Value strings to the shared analyzer option base.
 */
using CommandLine;
using Janus.Core.Utils;
using System.Collections.Generic;

namespace Janus.Analyzers.KeyValue
{
    public class CLIOptions:Janus.Core.Utils.CLIOptionsAnalyzersBase
    {

        [Option('s', "searchPatterns", HelpText = "Search pattern to be performed on the given data. Search using \"Key=Value\", where Key= Property name, Value= Property value. Example: License=MIT")]
        public IEnumerable<string> SearchPatterns { get; set; }

    }
}
