/*
 * Command-line entry point: it parses the arguments into CLIOptions, stores them in the static
 * Program.options field, turns each "<id>;<version>" argument into a name/version pair, resolves
 * the pairs through PyPIParser and passes the items to DataWorker.Print. PyPIWrapper reads the
 * repository URL, cache flag and depth from that static field. Parse and resolver errors go to
 * standard error and nothing is printed.
 */
using Janus.Core.Models;
using Janus.Core.Utils;
using Janus.Parsers.PythonPyPi.Parser;
using CommandLine;
using CommandLine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Janus.Parsers.PythonPyPi
{
    public class CLIOptions : CLIOptionsCoreBase
    {
        [Option("analyzeDependencies", HelpText = "List of dependencies to be analyzed (\"<id>;<version>\")")]
        public IEnumerable<string> InputDependencies { get; set; }

        /// <summary>
        /// The value, including -1, is handed unchanged to the resolver as --max-depth.
        /// </summary>
        [Option('d', "depth", Default = -1, HelpText = "Depth of the search in the dependency tree (Possible value: 1 - n), -1 is maximum.")]
        public int SearchDepth { get; set; }

        /// <summary>
        /// Handed to pipgrip as its index URL; metadata lookups go to the JSON API on the same
        /// scheme, host and port.
        /// </summary>
        [Option('r', "repositoryUrl", Default = "https://pypi.org/simple", HelpText = "PyPI repository URL")]
        public string RepositoryURL { get; set; }

        [Option("noCacheDir", Default = false, HelpText = "Does not consider local cache dir state during dependency graph creation")]
        public bool DisableCacheDir { get; set; }
    }

    class Program
    {
        /// <summary>
        /// PyPIWrapper reads this field directly, so it must be set before any parsing starts;
        /// RunOptions sets it first.
        /// </summary>
        public static CLIOptions options = null;

        static void Main(string[] args)
        {
            CommandLine.Parser.Default.ParseArguments<CLIOptions>(args)
                                    .WithParsed<CLIOptions>(RunOptions)
                                    .WithNotParsed(HandleParseError);
        }

        private static void RunOptions(CLIOptions opts)
        {
            options = opts;

            IList<DependencyItem> analyzedDependencies = new List<DependencyItem>();

            // With no inputs the list stays empty and the run ends at the "Nothing to print"
            // message.
            if (options.InputDependencies.Any())
            {
                var packages = new List<Tuple<string, string>>();
                foreach(var dependency in options.InputDependencies)
                {
                    // "foo;1.0" gives ("foo", "1.0"); "foo" or "a;b;c" split into a count other
                    // than two and are skipped with a warning.
                    var splitted = dependency.Split(";");
                    if (splitted.Length != 2)
                    {
                        Console.Error.WriteLine("Error: Wrong dependency info format provided, problem is with the: \"" + dependency + "\" (Skipping ...)");
                        continue;
                    }

                    packages.Add(Tuple.Create(splitted[0], splitted[1]));
                }

                var result = PyPIParser.ParseDependencies(packages);
                // A resolver failure aborts the whole run, so nothing is printed for any package.
                if (!result.OperationSuccessful)
                {
                    foreach (var error in result.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }
                    return;
                }

                analyzedDependencies = result.Result;
            }            

            if (analyzedDependencies.Count > 0)
            {
                DataWorker.Print(analyzedDependencies, options);
                return;
            }

            Console.Error.WriteLine("Nothing to print!");
            Console.Error.WriteLine("Skipping printings...");
        }

        static void HandleParseError(IEnumerable<Error> errs)
        {
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach (var err in errs) 
            {
                Console.Error.WriteLine(err);
            }
        }
    }
}
