/*
 * Command-line entry that reads a serialized data wrapper from a file or standard input, runs
 * CircularDependencyAnalyzer on it, and prints the data. Argument parsing hands the options to
 * RunOptions, which stores them before doing any work. Analysis and printing each catch their own
 * exceptions, so the data is still printed when analysis fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommandLine;
using Janus.Core.Importers;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Core.Utils;

namespace Janus.Analyzers.CircularDependency
{
    internal class Program
    {
        /// <summary>
        /// Static so the print step can reach the parsed options.
        /// </summary>
        private static CLIOptions _options;

        /// <summary>
        /// CommandLineParser calls RunOptions on success, or HandleParseError with the list of
        /// parse errors.
        /// </summary>
        static void Main(string[] args)
        {
            Parser.Default.ParseArguments<CLIOptions>(args)
                .WithParsed<CLIOptions>(RunOptions)
                .WithNotParsed(HandleParseError);
        }

        private static void RunOptions(CLIOptions opts)
        {
            _options = opts;

            ImportResult<DataSerializationWrapper> dataWrapper;

            // With no input file the wrapper is read from standard input; ForceImport is passed to
            // the importer in both cases.
            if (opts.InputFile != null)
            {
                // A missing file ends the run before any import is tried.
                if (!File.Exists(opts.InputFile))
                {
                    Console.Error.WriteLine("ERROR: File does not exist! (Path: " + opts.InputFile + ")");
                    return;
                }

                dataWrapper = JsonImporter.Instance.ImportWrapperFromFile(opts.InputFile, opts.ForceImport);
            }
            else
            {
                dataWrapper = JsonImporter.Instance.ImportWrapperFromStream(Console.In, opts.ForceImport);
            }

            // An import failure prints every error and stops before analysis or printing.
            if (!dataWrapper.OperationSuccessful)
            {
                foreach (var error in dataWrapper.Errors)
                {
                    Console.Error.WriteLine(error);
                }

                return;
            }

            var analyzer = new CircularDependencyAnalyzer();

            try
            {
                // Annotates the objects inside dataWrapper.Result.Data in place, which the print
                // below outputs.
                analyzer.ProcessDataWrapper(dataWrapper.Result);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: During analysis ...");
                Console.Error.WriteLine("Detailed error: " + e.Message);
            }

            try
            {
                // Runs even if the analysis threw, printing whatever Data holds at that point.
                DataWorker.Print(dataWrapper.Result.Data, _options);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: During data print ...");
                Console.Error.WriteLine("Detailed error: " + e.Message);
            }
        }

        private static void HandleParseError(IEnumerable<Error> errs)
        {
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach (var error in errs)
            {
                Console.Error.WriteLine(error);
            }
        }

        /// <summary>
        /// Builds the graph A→B→C→D→B with E unconnected, so B, C and D form the only cycle, and
        /// prints the five items as JSON.
        /// </summary>
        private void debugTest()
        {
            var A = new DependencyItem()
            {
                Id = "A"
            };
            var B = new DependencyItem()
            {
                Id = "B"
            };
            var C = new DependencyItem()
            {
                Id = "C"
            };
            var D = new DependencyItem()
            {
                Id = "D"
            };
            var E = new DependencyItem()
            {
                Id = "E"
            };
            A.Dependencies.Add(new DependencyEdge()
            {
                Parent = A,
                Link = B,
            });
            B.Dependencies.Add(new DependencyEdge()
            {
                Parent = B,
                Link = C,
            });
            C.Dependencies.Add(new DependencyEdge()
            {
                Parent = C,
                Link = D,
            });
            D.Dependencies.Add(new DependencyEdge()
            {
                Parent = D,
                Link = B,
            });

            var analyzer = new CircularDependencyAnalyzer();

            DataWorker.Print(new List<DependencyItem>() { A, B, C, D, E },
                new CLIOptionsCoreBase()
                {
                    OutputType = Core.Enums.EOutputType.JSON // Just for printing test
                });
        }
    }
}
