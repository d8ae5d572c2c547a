/*
 * Counter analyzer command-line options: the base analyzer options plus a -t/--outputType switch
 * that defaults to Text.
 */
using CommandLine;
using Janus.Core.Enums;
using Janus.Core.Utils;

namespace Janus.Analyzers.Counter
{
    public class CLIOptions : CLIOptionsAnalyzersBase
    {

        [Option(
            't',
            "outputType",
            Default = EOutputType.Text,
            HelpText = "Type of the output data. Supported types: \"Text\""
        )]
        public EOutputType OutputType { get; set; }
    }
}
