/*
 * Command-line options for the analyzer, taken whole from the shared analyzer base.
 */
using Janus.Core.Utils;

namespace Janus.Analyzers.CircularDependency
{
    public class CLIOptions : CLIOptionsAnalyzersBase
    {
    }
}
