/*
 * Entry point that parses the options, turns the requested solutions, projects or listed packages
 * into dependency trees, and hands them to DataWorker for printing. Parsing produces each item's
 * direct package references. A breadth-first crawl from each direct dependency then adds
 * sub-dependencies from the NuGet feed down to the requested depth. The options and a cache of
 * DependencyItems keyed by package id and version are static and shared by every crawl in the run,
 * so a package met again under the same key reuses one object. RunOptions must store the options
 * before any parsing or crawling, since both read them.
 */
using CommandLine;
using Janus.Core.Models;
using Janus.Core.Utils;
using Janus.Parsers.DotnetCoreNuget.NugetAPI;
using Janus.Parsers.DotnetCoreNuget.Parser;
using NuGet.Protocol.Core.Types;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Janus.Parsers.DotnetCoreNuget {
    class Program {
        private static NugetWrapper _nugetWrapper = NugetWrapper.Instance;
        public static CLIOptions options;
        /// <summary>
        /// Holds every item the crawler has dequeued, keyed by (Id, Version) with exact string
        /// comparison; it is never cleared, so its contents carry across all projects and solutions
        /// in one run.
        /// </summary>
        private static Dictionary<Tuple<string, string>, DependencyItem> _cachedDependencies = new Dictionary<Tuple<string, string>, DependencyItem>();
        /// <summary>
        /// WithParsedAsync awaits RunOptions only when parsing succeeds; otherwise WithNotParsed
        /// reports the errors.
        /// </summary>
        static async Task Main(string[] args) {
            (await CommandLine.Parser.Default.ParseArguments<CLIOptions>(args).WithParsedAsync(RunOptions))
                .WithNotParsed(HandleParseError);
        }

        static async Task RunOptions(CLIOptions opts) {
            // Stored first because ParseProject, the crawlers and GetDependencies read the
            // repository URL, depth and framework from this field.
            options = opts;
            IList<SolutionItem> solutions    = new List<SolutionItem>();
            IList<ProjectItem>  projects     = new List<ProjectItem>();
            IList<DependencyItem> dependencies = new List<DependencyItem>();

            // Listed dependencies take precedence: when any are given, project files are ignored.
            if (opts.InputDependencies.Any()) {
                // The framework selects each package's dependency group, and listed packages have
                // no project to read it from.
                if (string.IsNullOrEmpty(opts.FrameworkVersion)) {
                    Console.Error.WriteLine("Input dependencies specified, but framework this option requires framework version to be also specified!");
                    Console.Error.WriteLine("Skipping...");
                    return;
                }
                foreach (var inputDependency in options.InputDependencies) {
                    var dependency = await ProcessInputDependency(inputDependency, options.SearchDepth);
                    if (dependency != null) {
                        dependencies.Add(dependency);
                    }
                }
            } else if (opts.InputFiles.Any()) {
                foreach (var file in opts.InputFiles) {
                    if (!File.Exists(file)) {
                        Console.Error.WriteLine($"File {file} does not exist!");
                        Console.Error.WriteLine("Skipping...");
                        continue;
                    }
                    // The extension keeps its dot and the string switch is case-sensitive, so
                    // "App.CSPROJ" falls to the default branch.
                    switch (Path.GetExtension(file)) {
                        case ".csproj":
                            var project = await ProcessProject(file);
                            projects.Add(project);
                            break;
                        case ".sln":
                            var solution = await ProcessSolution(file);
                            solutions.Add(solution);
                            break;
                        default:
                            Console.Error.WriteLine($"File {file} has unknown extension!");
                            Console.Error.WriteLine("Supported extensions are \".csproj\" and \".sln\"!");
                            Console.Error.WriteLine("Skipping...");
                            continue;
                    }
                }
                // In-build issue, check it here.
                if (solutions.Count > 0 && projects.Count > 0) {
                    Console.Error.WriteLine("Mixed input detected, unable to serialize!");
                    Console.Error.WriteLine("You can not combine the solution and project in the same job!");
                    Console.Error.WriteLine("Skipping printing...");
                    return;
                }
            } else {
                Console.Error.WriteLine("Nothing to work with!");
                Console.Error.WriteLine("Please specify the input using command line arguments!");
                Console.Error.WriteLine("For more information use --help");
            }

            // At most one list can be non-empty at this point, so this order only decides which
            // printer is used.
            if (solutions.Count > 0) {
                DataWorker.Print(solutions, options);
            } else if (projects.Count > 0) {
                DataWorker.Print(projects, options);
            } else if (dependencies.Count > 0) {
                DataWorker.Print(dependencies, options);
            } else {
                Console.Error.WriteLine("Nothing to print!");
                Console.Error.WriteLine("Skipping printings...");
            }
        }

        /// <summary>
        /// Writes each CommandLine error to standard error; no command runs when parsing fails.
        /// </summary>
        static void HandleParseError(IEnumerable<Error> errs) {
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach (var e in errs) {
                Console.Error.WriteLine(e);
            }
        }

        /// <summary>
        /// Process one .sln file.
        /// </summary>
        /// <param name="solutionPath">Path to .sln file</param>
        /// <returns>SolutionItem - root element</returns>
        private static async Task<SolutionItem> ProcessSolution(string solutionPath) {
            // Parsing fills the direct references, and crawling then adds their sub-dependencies
            // project by project.
            var solution = DotnetCoreParser.ParseSolution(solutionPath);
            await CrawlSubDependenciesForSolution(solution, options.SearchDepth);

            return solution;
        }

        /// <summary>
        /// Process one .csproj file.
        /// </summary>
        /// <param name="projectPath">Path to .csproj file</param>
        /// <returns>ProjectItem - root element</returns>
        static async Task<ProjectItem> ProcessProject(string projectPath) {
            var project = DotnetCoreParser.ParseProject(projectPath);
            await CrawlSubDependenciesForProject(project, options.SearchDepth);

            return project;
        }

        /// <summary>
        /// Create a dependency item from input.
        /// </summary>
        /// <param name="dependencyInfo">Dependency info eg. "Newtonsoft.json;12.0.3"</param>
        /// <param name="depth">Depth of crawling.</param>
        /// <returns></returns>
        static async Task<DependencyItem> ProcessInputDependency(string dependencyInfo, int depth = -1) {
            // Input must be exactly "<id>;<version>", e.g. "Newtonsoft.Json;12.0.3" splits into
            // two parts; any other count, or a version NuGet cannot read, is rejected.
            var split = dependencyInfo.Split(";");
            if (split.Length != 2 || !NuGetVersion.TryParse(split[1], out _)) {
                Console.Error.WriteLine($"Error: Wrong dependency info format provided, problem is with the: \"{dependencyInfo}\" (Skipping ...)");
                return null;
            }
            // A package the feed does not hold still yields an item with only its id and version,
            // and the crawl then finds no dependencies for it.
            var depItem = await _nugetWrapper.FillMetadataAsync(split[0], split[1], options.RepositoryURL);
            // Listed packages are crawled with the framework from the options, since there is no
            // project framework to use.
            await CrawlSubDependenciesForDependency(depItem, options.FrameworkVersion, depth);
            return depItem;
        }

        private static async Task CrawlSubDependenciesForSolution(SolutionItem solution, int depth = -1) {
            foreach (var projEdge in solution.Projects) {
                if (projEdge.Link != null) {
                    await CrawlSubDependenciesForProject(projEdge.Link, depth);
                }
            }
        }

        private static async Task CrawlSubDependenciesForProject(ProjectItem project, int depth = -1) {
            // At depth 1 only the direct references are wanted, so nothing is crawled; the
            // breadth-first loop would also stop at once.
            if (depth == 1) {
                return;
            }
            foreach (var dependencyEdge in project.Dependencies) {
                if (dependencyEdge.Link != null) {
                    // Each direct dependency starts its own crawl, and the project's target
                    // framework selects the dependency group.
                    await CrawlSubDependenciesForDependency(dependencyEdge.Link, project.LanguageVersion, depth);
                }
            }
        }

        /// <summary>
        /// BFS - Search the Dependency tree for sub-dependencies using NuGet API and filling dependency result structure.
        /// </summary>
        /// <param name="dependencyToBeCrawled">Parent dependency object.</param>
        /// <param name="frameworkVersion">Target framework version (Example: netstandard2.1).</param>
        /// <param name="depth">Maximum search depth, 1 will not search anything.</param>
        private static async Task CrawlSubDependenciesForDependency(DependencyItem dependencyToBeCrawled, string frameworkVersion, int depth = -1) {
            var toBeCrawled = new Queue<DependencyItem>();
            var currentDepth = 1;
            toBeCrawled.Enqueue(dependencyToBeCrawled);
            // currentDepth is the tree level of the queued items, the crawled item being level 1, so a
            // depth of 3 reaches the sub-dependencies of its direct dependencies.
            while (toBeCrawled.Any() && (currentDepth < depth || depth == -1)) {
                // Only the items queued so far are of this level; what they add waits for the next.
                for (var levelSize = toBeCrawled.Count; levelSize > 0; levelSize--) {
                    var current = toBeCrawled.Dequeue();
                    var key = new Tuple<string, string>(current.Id, current.Version);
                    // An item already in the cache is not fetched again; instead the crawl's root
                    // takes over the cached item's dependency list, as happens when a second
                    // project references a package crawled earlier.
                    if (_cachedDependencies.ContainsKey(key)) {
                        dependencyToBeCrawled.Dependencies = _cachedDependencies[key].Dependencies;
                        continue;
                    } else {
                        // An item is cached when it is dequeued, before its own dependencies are
                        // fetched; items still in the queue when the depth runs out are never
                        // cached.
                        _cachedDependencies[key] = current;
                    }
                    // Each returned edge already links to the cached item when its key was cached,
                    // or else to a freshly fetched item.
                    var dependencies = await GetDependencies(current, frameworkVersion, _nugetWrapper);
                    foreach (var subDependency in dependencies) {
                        var oneCrawledItem = subDependency.Link;
                        // Create sub dependency
                        var subKey = new Tuple<string, string>(oneCrawledItem.Id, oneCrawledItem.Version);
                        // A sub-dependency whose key is already cached keeps its edge, which GetDependencies
                        // pointed at the cached item, and is not crawled again.
                        if (_cachedDependencies.ContainsKey(subKey)) {
                            current.Dependencies.Add(subDependency);
                        } else {
                            // A sub-dependency that is not cached but already waits in the queue
                            // is linked to the queued object, so both parents share it and it is
                            // crawled only once.
                            var subItemAlreadyInQueue = toBeCrawled
                                .Where(o => { return o.Id == oneCrawledItem.Id && o.Version == oneCrawledItem.Version; });
                            if (subItemAlreadyInQueue.Any()) {
                                subDependency.Link = subItemAlreadyInQueue.First();
                                current.Dependencies.Add(subDependency);
                                continue;
                            }
                            current.Dependencies.Add(subDependency);
                            toBeCrawled.Enqueue(oneCrawledItem);
                        }
                    }
                }
                // Trace with depth 2: level 1 is the root, whose direct dependencies are queued;
                // currentDepth then becomes 2 and the loop ends, so only direct dependencies are
                // added.
                currentDepth++;
            }
        }

        /// <summary>
        /// Gets the direct dependencies for an item.
        /// </summary>
        /// <param name="dependency">Dependency item.</param>
        /// <param name="frameworkVersion">Framework version.</param>
        /// <param name="nugetWrapper">NugetWrapper instance.</param>
        /// <returns>List of direct dependencies.</returns>
        private static async Task<List<DependencyEdge>> GetDependencies(DependencyItem dependency, string frameworkVersion, NugetWrapper nugetWrapper) {
            var results = new List<DependencyEdge>();
            SourcePackageDependencyInfo info = await nugetWrapper.GetDependencyDataAsync(dependency.Id, dependency.Version, frameworkVersion, options.RepositoryURL);
            // The feed holds no such package, so there is nothing to crawl.
            if (info == null) {
                return results;
            }
            // Each PackageDependency becomes one edge, and its version limits copy the bounds of
            // the range.
            foreach (var item in info.Dependencies) {
                DependencyItem dependencyItem = null;
                // The cache key uses the range's minimum version, so a dependency is resolved and
                // fetched at its lowest allowed version; a range without one takes the lowest version
                // on the feed that it allows.
                var minVersion = item.VersionRange.MinVersion ?? await nugetWrapper.GetLowestVersionAsync(item.Id, item.VersionRange, options.RepositoryURL);
                // The key is built from strings, so it matches a cache entry only when the version
                // text is identical.
                var key = new Tuple<string, string>(item.Id, minVersion.ToString());
                if (_cachedDependencies.ContainsKey(key)) {
                    dependencyItem = _cachedDependencies[key];
                } else {
                    // A freshly fetched item is not cached here; it enters the cache only if the
                    // crawl later dequeues it.
                    dependencyItem = await nugetWrapper.FillMetadataAsync(item.Id, minVersion.ToString(), options.RepositoryURL);
                }
                var dependencyEdge = new DependencyEdge();
                dependencyEdge.Parent = dependency;
                dependencyEdge.Link = dependencyItem;
                // Example: "[1.2.0, 2.0.0)" gives the limits >= 1.2.0 and < 2.0.0, while a bare
                // "1.2.0" is a minimum-only range and gives just >= 1.2.0.
                if (item.VersionRange.HasLowerBound) {
                    if (item.VersionRange.IsMinInclusive) {
                        dependencyEdge.VersionLimits.Add(new VersionLimit() { RequiredVersion = item.VersionRange.MinVersion.ToString(), LimitSymbol = VersionLimit.OperatorType.GreaterOrEqual });
                    } else {
                        dependencyEdge.VersionLimits.Add(new VersionLimit() { RequiredVersion = item.VersionRange.MinVersion.ToString(), LimitSymbol = VersionLimit.OperatorType.Greater });
                    }
                }
                // A range with no upper bound adds no upper limit, so an edge can carry zero, one
                // or two limits.
                if (item.VersionRange.HasUpperBound) {
                    if (item.VersionRange.IsMaxInclusive) {
                        dependencyEdge.VersionLimits.Add(new VersionLimit() { RequiredVersion = item.VersionRange.MaxVersion.ToString(), LimitSymbol = VersionLimit.OperatorType.LowerOrEqual });
                    } else {
                        dependencyEdge.VersionLimits.Add(new VersionLimit() { RequiredVersion = item.VersionRange.MaxVersion.ToString(), LimitSymbol = VersionLimit.OperatorType.Lower });
                    }
                }
                results.Add(dependencyEdge);
            }
            return results;
        }
    }
}
