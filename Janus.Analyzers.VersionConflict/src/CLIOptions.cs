/*
 * Declares no options of its own; every option comes from CLIOptionsAnalyzersBase.
 */
using Janus.Core.Utils;

namespace Janus.Analyzers.VersionConflict
{
    public class CLIOptions: CLIOptionsAnalyzersBase
    {

    }
}
