/*
 * Command-line options bound by the CommandLine library and read by Main and, through the static
 * Program.options, by PyPIWrapper.
 */
using System.Collections.Generic;
using Janus.Core;
using Janus.Core.Utils;
using CommandLine;

namespace Janus.Parsers.PythonPyPi
{
    public class CLIOptions : CLIOptionsCoreBase
    {
        [Option("analyzeDependencies", Required = false, HelpText = "List of dependencies to be analyzed (\"<id>;<version>\")")]
        public IEnumerable<string> InputDependencies { get; set; }

        /// <summary>
        /// Main maps any negative value to int.MaxValue, so expansion then ends only when a level
        /// yields no new dependencies.
        /// </summary>
        [Option('d', "depth", Required = false, HelpText = "Depth of the search in the dependency tree (Possible value: 1 - n), -1 is maximum.", Default = -1)]
        public int SearchDepth { get; set; }

        [Option('r', "repositoryUrl", Required = false, HelpText = "PyPI repository URL", Default = "https://pypi.org/simple")]
        public string RepositoryURL { get; set; }

        /// <summary>
        /// Only cache reads are skipped; fetched trees are still added to the cache.
        /// </summary>
        [Option("noCacheDir", Required = false, HelpText = "Does not consider local cache dir state during dependency graph creation", Default = false)]
        public bool DisableCacheDir { get; set; }
    }
}
