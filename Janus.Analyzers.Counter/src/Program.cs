/*
 * Command-line entry point for the counter analyzer. It parses options, loads a serialized data
 * wrapper from a file or standard input, runs CounterAnalyzer on it and prints the two counts as
 * text. RunOptions holds the whole pipeline; each failing stage writes to stderr and ends the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommandLine;
using Janus.Core.Importers;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Core.Enums;

namespace Janus.Analyzers.Counter
{
    class Program
    {
        static CLIOptions _options;

        /// <summary>
        /// CommandLineParser calls one of the two handlers, depending on whether args bind to
        /// CLIOptions.
        /// </summary>
        static void Main(string[] args)
        {
            Parser.Default.ParseArguments<CLIOptions>(args)
                .WithParsed(RunOptions)
                .WithNotParsed(HandleParseError);
        }

        /// <summary>
        /// Stores the options in _options, then validates the output type before any input is read.
        /// An unsupported type therefore fails without touching the file or stdin.
        /// </summary>
        static void RunOptions(CLIOptions opts)
        {
            _options = opts;

            //Check the output type
            if (opts.OutputType != EOutputType.Text)
            {
                Console.Error.WriteLine($"Unsupported option to print, \"{opts.OutputType}\" not available!");
                return;
            }

            //1. Import the data
            ImportResult<DataSerializationWrapper> importWrapper;

            //Handle the data input (CIN or file) + Import the wrapper with the data type info
            if (opts.InputFile != null)
            {
                //Trying to read from a path
                if (!File.Exists(opts.InputFile))
                {
                    Console.Error.WriteLine("ERROR: File does not exist! (Path: " + opts.InputFile + ")");
                    return;
                }

                //Get the wrapper from the file
                importWrapper = JsonImporter.Instance.ImportWrapperFromFile(opts.InputFile, opts.ForceImport);
            }
            else
            {
                //Get the wrapper from the stream
                importWrapper = JsonImporter.Instance.ImportWrapperFromStream(Console.In, opts.ForceImport);
            }

            //Process the data
            if (importWrapper.OperationSuccessful == false)
            {
                // Import errors are listed one per line on stderr, and no analysis is attempted.
                foreach (var err in importWrapper.Errors)
                {
                    Console.Error.WriteLine(err);
                }
                return;
            }

            //Start processing the data ...
            CounterAnalyzer analyzer = new CounterAnalyzer();
            // Stays null unless analysis completes. ProcessDataWrapper can also return early
            // without throwing, leaving AnalyzerResult null.
            AnalysisResultModel result = null;
            // Exceptions from deserialization or traversal are caught here and stop the run before
            // printing.
            try
            {
                analyzer.ProcessDataWrapper(importWrapper.Result);
                result = analyzer.AnalyzerResult;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: During analysis ...");
                Console.Error.WriteLine("Detailed error: " + ex.Message);
                return;
            }

            try
            {
                // Repeats the earlier output-type check; given the guard at the top, only the Text
                // branch can run.
                if (opts.OutputType == EOutputType.Text)
                {
                    PrintResultText(result, opts.OutputFile);
                } 
                else
                {
                    Console.Error.WriteLine($"Unsupported option to print, \"{opts.OutputType}\" not available!");
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ERROR: During data print ...");
                Console.Error.WriteLine("Detailed error: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists each parse error after a header line; nothing else runs in this case.
        /// </summary>
        static void HandleParseError(IEnumerable<Error> errs)
        {
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach (var err in errs)
            {
                Console.Error.WriteLine(err);
            }
        }

        /// <summary>
        /// When outFile is set, File.WriteAllText replaces that file's contents; otherwise the text
        /// goes to stdout. The output is two lines, UniquePackagesCount and then
        /// AnnotatedUniquePackagesCount, each followed by its number.
        /// </summary>
        static void PrintResultText(AnalysisResultModel results, string outFile = null)
        {
            if (outFile != null)
            {
                try
                {
                    File.WriteAllText(outFile, results.ToString());
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Export failed!");
                    // The exception detail goes to standard output, while the failure notice above
                    // goes to stderr.
                    Console.WriteLine(e);
                }
            }
            else
            {
                Console.WriteLine(results.ToString());
            }
        }
    }
}
