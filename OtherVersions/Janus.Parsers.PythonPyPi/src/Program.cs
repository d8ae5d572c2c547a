using Janus.Core.Utils;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Parsers.PythonPyPi.Parser;
using System;
using System.Collections.Generic;
using System.Linq;
using CommandLine;
using CommandLine.Text;

using System.Text.Json;
using System.Text.Json.Serialization;

namespace Janus.Parsers.PythonPyPi
{
    internal class Program
    {
		/// <summary>
		/// Static so other code can read the parsed options after Main sets them.
		/// </summary>
		public static CLIOptions options;

        static int Main(string[] args)
        {
            /// Parse Command Line
            var cliResult = CommandLine.Parser.Default.ParseArguments<CLIOptions>(args);

            // Help or version requests also count as not parsed and exit with -1.
            if (cliResult.Tag == ParserResultType.NotParsed)
            {
                Console.Error.WriteLine("Unable to parse CLI Arguments.");
                return -1;
            }

            options = ((Parsed<CLIOptions>)cliResult).Value;

            /// Holds all root dependencies with their metadata
            var rootResult = new List<DependencyItem>();

            /// Holds all remaining work, including the root dependencies
            var workQueue = new List<DependencyItem>();

            var maxDepth = options.SearchDepth;

            /// Determine depth to use
            var totalDepth = maxDepth < 0 ? int.MaxValue : maxDepth;

            /// Add the initial dependencies
            foreach (var inputDependency in options.InputDependencies)
            {
                // Input without a ';' is reported and skipped; extra parts after the second are
                // ignored.
                var parts = inputDependency.Split(';');
                if (parts.Length < 2)
                {
                    Console.Error.WriteLine("Error: Wrong dependency info format provided, problem is with the: \"" + inputDependency + "\" (Skipping ...)");
                    continue;
                }

                /// Add the new work queue item
                workQueue.Add(new DependencyItem
                {
                    Identifier = parts[0],
                    Version = parts[1],
                });

                /// add the root item to the depTree
                rootResult.Add(workQueue.Last());
            }
            var currentDepth = 0;
            // A depth of 0 skips the loop and prints only the root items; a level with no new
            // dependencies ends it.
            while (currentDepth < totalDepth && workQueue.Count > 0)
            {
                List<Tuple<string, string>> parsedPackages = new List<Tuple<string, string>>();
                /// Should theoretically only be needed if the nodes are not already in the DB
                foreach (var item in workQueue)
                {
                    parsedPackages.Add(new Tuple<string, string>(item.Identifier, item.Version));
                }
                var depGraphResult = PyPIParser.ParseDependencies(parsedPackages);

                /// Ensure all the items were added to the PackageURL DB
                if (depGraphResult.Success == false)
                {
                    System.Console.Error.WriteLine($"Failed to fetch dependency graph of depth {currentDepth} for some node(s) in the queue, error: {depGraphResult.Error}");
                    break;
                }

                // Each queued item takes the dependencies of the fetched item with its id and
                // version; together they are the next level.
                var nextLevel = new List<DependencyItem>();
                foreach (var queued in workQueue)
                {
                    var fetched = depGraphResult.Item.Find(x => x.Identifier == queued.Identifier && x.Version == queued.Version);
                    foreach (var child in fetched?.Dependencies ?? new List<DependencyItem>())
                    {
                        child.Parents.Remove(fetched);
                        child.Parents.Add(queued);
                        queued.Dependencies.Add(child);
                        if (!nextLevel.Contains(child))
                        {
                            nextLevel.Add(child);
                        }
                    }
                }
                workQueue = nextLevel;

                currentDepth++;
            }
            // Parents and Dependencies link both ways, so a link back to an item being written is
            // written as null.
            System.Console.WriteLine(JsonSerializer.Serialize(rootResult, new JsonSerializerOptions { WriteIndented = true, ReferenceHandler = ReferenceHandler.IgnoreCycles }));

            return 0;
        }
    }
}
