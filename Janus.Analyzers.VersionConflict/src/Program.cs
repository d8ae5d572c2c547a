/*
 * Entry point that parses command-line arguments into CLIOptions, imports a serialized data
 * wrapper from a file or from standard input, runs VersionConflictAnalyzer on it and prints the
 * resulting data. Parse errors, a missing input file and import failures are written to standard
 * error and end the run. Analysis and print failures are caught and reported separately, so
 * printing is still attempted after the analysis throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CommandLine;
using Janus.Core.Models;
using Janus.Core.Importers;
using Janus.Core.Utils;

namespace Janus.Analyzers.VersionConflict
{
    class Program
    {
        private static CLIOptions _options = null;

        static void Main(string[] args)
        {
            CommandLine.Parser.Default.ParseArguments<CLIOptions>(args)
                .WithParsed<CLIOptions>(opts => RunOptions(opts))
                .WithNotParsed(errs => HandleParseError(errs));
        }

        private static void RunOptions(CLIOptions opts)
        {
            // Kept in a static field so the print step can reach the options after RunOptions
            // hands off.
            _options = opts;

            // Only a given path is checked; with no InputFile the data comes from standard input.
            if (opts.InputFile != null && !File.Exists(opts.InputFile))
            {
                Console.Error.WriteLine("ERROR: File does not exist! (Path: " + opts.InputFile + ")");
                return;
            }

            // ForceImport goes to whichever importer call is chosen.
            var importResult = opts.InputFile != null ?
                JsonImporter.Instance.ImportWrapperFromFile(opts.InputFile, opts.ForceImport):
                JsonImporter.Instance.ImportWrapperFromStream(Console.In, opts.ForceImport);

            if (!importResult.OperationSuccessful)
            {
                foreach (var importError in importResult.Errors)
                {
                    Console.Error.WriteLine(importError);
                }
                return;
            }

            var analyzer = new VersionConflictAnalyzer();

            try
            {
                analyzer.ProcessDataWrapper(importResult.Result);
            }
            catch (Exception analysisException)
            {
                Console.Error.WriteLine("ERROR: During analysis ...");
                Console.Error.WriteLine($"Detailed error: {analysisException.Message}");
            }

            // Prints importResult.Result.Data, which ProcessDataWrapper replaces with the typed
            // list when its typed import succeeds; otherwise the data printed is what the first
            // import produced.
            try
            {
                //print out processed
                DataWorker.Print(importResult.Result.Data, _options);
            }
            catch (Exception printException)
            {
                Console.Error.WriteLine("ERROR: During data print ...");
                Console.Error.WriteLine($"Detailed error: {printException.Message}");
            }
        }

        private static void HandleParseError(IEnumerable<Error> errs)
        {
            // Each parser error is listed under this header; nothing else runs after a failed
            // parse.
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach (Error error in errs)
            {
                Console.Error.WriteLine(error);
            }
        }

    }
}
