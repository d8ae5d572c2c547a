/*
 * Defines the command-line options that the CommandLine library parses and Program keeps for the
 * whole run. If both listed dependencies and project files are given, the listed dependencies win,
 * and they also need a framework version.
 */
using CommandLine;
using System.Collections.Generic;
using Janus.Core.Utils;

namespace Janus.Parsers.DotnetCoreNuget {
    public class CLIOptions : CLIOptionsCoreBase {
        [Option('f', "projectFiles", HelpText = "Input project files to be processed. (*.csproj or *.sln)")]
        public IEnumerable<string> InputFiles { get; set; }

        [Option("analyzeDependencies", HelpText = "List of dependencies to be analyzed (\"<id>;<version>\") This option disables input files option values, framework version has to be specified!")]
        public IEnumerable<string> InputDependencies { get; set; }

        [Option("frameworkVersion", Default = null, HelpText = "For custom dependency input, the framework version must be specified! (Example: \"net5.0\", \"netstandard2.1\", etc)")]
        public string FrameworkVersion { get; set; }

        /// <summary>
        /// The crawler reads this value: -1 means no limit, 1 fetches no sub-dependencies, and 2
        /// stops at direct dependencies.
        /// </summary>
        [Option('d', "depth", Default = -1, HelpText = "Depth of the search in the dependency tree (Possible value: 1 - n), -1 is maximum.")]
        public int SearchDepth { get; set; }

        [Option('r', "repositoryUrl", Default = "https://api.nuget.org/v3/index.json", HelpText = "Nuget v3 repository URL")]
        public string RepositoryURL { get; set; }
    }
}
