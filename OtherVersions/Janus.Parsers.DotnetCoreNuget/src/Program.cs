using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NuGet.Packaging.Core;
using Janus.Parsers.DotnetCoreNuget.Parser;
using Janus.Parsers.DotnetCoreNuget.NugetAPI;
using CommandLine;
using Janus.Core.Models;

namespace Janus.Parsers.DotnetCoreNuget {
  class Program {

    /// <summary>
    /// Kept static so the helper methods can read the repository URL and framework version without
    /// passing them along.
    /// </summary>
    public static CLIOptions options;

    static async Task Main(string[] args) {
      await CommandLine.Parser.Default.ParseArguments<CLIOptions>(args)
        .WithNotParsed(HandleParseError)
        .WithParsedAsync(Run);
    }

    /// <summary>
    /// Main function.
    /// 
    ///       - Parse supplied dependencies or project(s)/solution(s) input.
    ///       - Parse target .csproj, .sln file for dependencies
    ///       - Crawl package dependencies using the Nuget API
    /// </summary>
    /// <param name="opts">Parsed input options.</param>
    /// <returns></returns>
    private static async Task Run(CLIOptions opts) {
      options = opts;

      IList<SolutionItem> solutions = new List<SolutionItem>();
      IList<ProjectItem> projects = new List<ProjectItem>();
      IList<DependencyItem> dependencies = new List<DependencyItem>();

      // The first case of run, target set of packages to be analyzed in dependency tree
      if (opts.InputDependencies.Any()) {
        
        // Parse packages in --analyzeDependencies
        foreach(var dependencyInfo in opts.InputDependencies) {
          var dependency = await ParseDependencyInfoAsync(dependencyInfo, opts.SearchDepth);
          if(dependency == null) {
            Console.WriteLine("Unable to parse dependency info, check target input options.");
            // One malformed pair aborts the whole run, including pairs already crawled.
            return;
          }

          dependencies.Add(dependency);
        }
      } else { // The second case, single project or solution parse, the first part of run.

        // 1. Parse projects and solutions + throw error when no valid option defined
        if(opts.InputFiles == null || !opts.InputFiles.Any()) {
          Console.WriteLine("No input files defined, use --help for more information.");
          return;
        }

        // Parse input solutions/projects
        foreach(var inpFilePath in opts.InputFiles) {
          // Parse sln
          if(inpFilePath.EndsWith(".sln")) {
            var solution = await ParseSolutionAsync(inpFilePath);
            solutions.Add(solution);
          }
          
          // Parse csproj
          if (inpFilePath.EndsWith(".csproj")) {
            var project = await ParseProjectAsync(inpFilePath);
            projects.Add(project);
          }
        }

        // Create Dependency tree
        // Final structure for .sln: SOLUTION -> PROJECT -> DEPENDENCIES
        foreach(var sln in solutions) {
          await StartCreatorSln(sln, opts.SearchDepth);
        }
        
        // Final structure for .csproj: PROJECT -> DEPENDENCIES
        foreach(var proj in projects) {
          await StartCreatorProj(proj, opts.SearchDepth);
        }

      }
    }

    static void HandleParseError(IEnumerable<Error> errs) {

      foreach (var e in errs) {
        
        // These errors are already reported by the parser's own help output, so they are not
        // printed a second time.
        if (e is HelpRequestedError || 
          e is VersionRequestedError || 
          e is MissingValueOptionError || 
          e is UnknownOptionError) { continue; }

        else { Console.WriteLine($"Unknown Error: {e.Tag}"); }
      }
    }

    /// <summary>
    /// Parse solution file asynchronously.
    /// </summary>
    /// <param name="solutionPath"></param>
    /// <returns></returns>
    private static async Task<SolutionItem> ParseSolutionAsync(string solutionPath) {
      return await Task.Run(() => DotnetCoreParser.ParseSolution(solutionPath));
    }

    /// <summary>
    /// Parse project file asynchronously.
    /// </summary>
    /// <param name="projectPath"></param>
    /// <returns></returns>
    private static async Task<ProjectItem> ParseProjectAsync(string projectPath) {
      return await Task.Run(() => DotnetCoreParser.ParseProject(projectPath));
    }

    /// <summary>
    /// Parse string in format: "<name>;<version>" as data required to start Nuget
    /// API download and construct dependency tree.
    /// </summary>
    /// <param name="dependencyInfo"></param>
    /// <param name="depth"></param>
    /// <returns></returns>
    private async static Task<DependencyItem> ParseDependencyInfoAsync(string dependencyInfo, int depth) {
      
      if(dependencyInfo == null) {
        return null;
      }

      // Expects exactly "<id>;<version>", e.g. "NuGet.Protocol;5.8.0" splits into two parts; extra
      // semicolons are rejected.
      string[] dependencyParts = dependencyInfo.Split(';');
      if(dependencyParts.Length != 2) {
        Console.WriteLine("Invalid dependency data format: " + dependencyInfo);
        return null;
      }

      // Fill metadata to dependency using Nuget API
      var dependency = await NugetWrapper.Instance.FillMetadataAsync(dependencyParts[0], dependencyParts[1],
        options.RepositoryURL);

      // The crawl runs here for each pair, so pairs are processed one after another while being
      // parsed.
      await StartPackageCrawler(dependency, options.FrameworkVersion, depth);

      return dependency;
    }

    /// <summary>
    /// Construct dependency trees of all projects in a solution.
    /// </summary>
    /// <param name="solution"></param>
    /// <param name="depth"></param>
    private static async Task StartCreatorSln(SolutionItem solution, int depth) {
      foreach(ProjectEdge projectEdge in solution.Projects) {
        await StartCreatorProj(projectEdge.Target, depth);
      }
    }

    /// <summary>
    /// Parse project dependencies and construct dependency tree required for
    /// vulnerability and security issues scan.
    /// </summary>
    /// <param name="project"></param>
    /// <param name="depth"></param>
    private static async Task StartCreatorProj(ProjectItem project, int depth) {

      // Parsing project dependency data...
      foreach(DependencyEdge dependencyEdge in project.Dependencies) {
        await StartPackageCrawler(dependencyEdge.Target, project.ProjectFramework, depth);
      }
    }

    /// <summary>
    /// "Entry" point for dependency cralwer for project/solution dependencie trees.
    /// </summary>
    private static async Task StartPackageCrawler(DependencyItem dependencyToBeCrawled, string frameworkVersion, int depth) {

      Queue<DependencyItem> crawlerQueue = new Queue<DependencyItem>();
      crawlerQueue.Enqueue(dependencyToBeCrawled);

      // Descend in dependency tree, -1 is maximum depth
      int crawlingDepth = 0;
      while(crawlerQueue.Any() && (depth < 0 || crawlingDepth < depth)) {
        // The level size is taken before dequeuing, so children enqueued in this pass wait for the
        // next level.
        int levelSize = crawlerQueue.Count;
        for(int index = 0; index < levelSize; index++) {
          DependencyItem dependency = crawlerQueue.Dequeue();
          var dependencyEdges = await GetDependencies(dependency, frameworkVersion, NugetWrapper.Instance);
          foreach(var edge in dependencyEdges) {
            // Nothing tracks visited packages, so a package shared by several parents is fetched
            // once per path.
            crawlerQueue.Enqueue(edge.Target);
          }
        }
        crawlingDepth++;
      }
    }

    /// <summary>
    /// Download dependencies of target package and return them as edges of the dependency tree.
    /// </summary>
    private static async Task<List<DependencyEdge>> GetDependencies(DependencyItem dependency, string frameworkVersion,
      NugetWrapper nugetWrapper) {
      List<DependencyEdge> dependencyEdges = new List<DependencyEdge>();

      var dependencyInfo = await nugetWrapper.GetDependencyDataAsync(dependency.Id, dependency.Version,
        frameworkVersion, options.RepositoryURL);
      if(dependencyInfo == null) {
        return dependencyEdges;
      }

      foreach(PackageDependency packageDependency in dependencyInfo.Dependencies) {
        // The lowest version of the range is used as the child's version, which is what NuGet
        // picks by default for a lower-bound range.
        var childDependency = await nugetWrapper.FillMetadataAsync(packageDependency.Id,
          packageDependency.VersionRange.MinVersion.ToNormalizedString(), options.RepositoryURL);

        dependencyEdges.Add(new DependencyEdge {
          Source = dependency,
          Target = childDependency
        });
      }

      return dependencyEdges;
    }
  }
}
