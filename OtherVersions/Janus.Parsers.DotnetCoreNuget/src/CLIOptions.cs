/*
 * Defines the command-line options that the CommandLine parser fills from the program arguments;
 * the run picks either the direct package list or the project/solution files.
 */
using System.Collections.Generic;
using CommandLine;
using Janus.Core.Utils;

namespace Janus.Parsers.DotnetCoreNuget {

  public class CLIOptions : CLIOptionsCoreBase {

    [Option('f', "projectFiles", HelpText = "Input project files to be processed. (*.csproj or *.sln)")]
    public IEnumerable<string> InputFiles { get; set; }

    /// <summary>
    /// If any entry is given, the project-file list is ignored. Each entry must split on ';' into
    /// exactly two parts, or the run stops.
    /// </summary>
    [Option("analyzeDependencies", HelpText = "List of dependencies to be analyzed (\"<id>;<version>\") " +
      "This option disables input files option values, framework version has to be specified!")]
    public IEnumerable<string> InputDependencies { get; set; }

    /// <summary>
    /// Applies to every crawled package in package-list mode; project files use their own
    /// TargetFramework instead.
    /// </summary>
    [Option("frameworkVersion", Default = null, HelpText = "For custom dependency input, the framework version must be "
      + "specified! (Example: \"net5.0\", \"netstandard2.1\", etc)")]
    public string FrameworkVersion { get; set; }
    
    /// <summary>
    /// Any negative value means no limit, and 0 fetches no dependency lists. With 2, the root's
    /// dependencies and their dependencies are fetched.
    /// </summary>
    [Option('d', "depth", Default = -1, HelpText = "Depth of the search in the dependency tree (Possible value: 1 - n), "
      + "-1 is maximum.")]
    public int SearchDepth { get; set; }
    
    [Option('r', "repositoryUrl", Default = "https://api.nuget.org/v3/index.json", HelpText = "Nuget v3 repository URL")]
    public string RepositoryURL { get; set; }
  }
}
