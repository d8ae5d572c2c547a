/*
 * Declares the counter's command-line options, extending the shared analyzer options.
 */
using CommandLine;
using Janus.Core.Enums;
using Janus.Core.Utils;

namespace Janus.Analyzers.Counter
{
    public class CLIOptions : CLIOptionsAnalyzersBase
    {
        #region Properties
        /// <summary>
        /// Set via -t or --outputType; Text when omitted.
        /// </summary>
        [Option('t', "outputType",
          Default = EOutputType.Text,
          HelpText = "Type of the output data. Supported types: \"Text\"")]
        public EOutputType OutputType { get; set; }
        #endregion
    }
}
