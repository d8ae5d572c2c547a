/*
 * Command-line entry point for the key/value analyzer: parses the options and turns each -s value
 * into a key/value pair. It reads the serialized wrapper from the given input file or from
 * standard input, runs KeyValueAnalyzer over it and passes the wrapper's Data, now carrying any
 * annotations, to DataWorker.Print. Parse, pattern and import failures end the run with messages
 * on stderr; analysis errors are reported but printing still happens.
 */
using CommandLine;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Core.Utils;
using System;
using System.Collections.Generic;
using System.IO;

namespace Janus.Analyzers.KeyValue
{
    class Program
    {
        private static CLIOptions _options;

        static void Main(string[] args)
        {
            Parser.Default.ParseArguments<CLIOptions>(args)
                .WithParsed(RunOptions).
                 WithNotParsed(HandleParseError);
        }

        private static void RunOptions(CLIOptions opts)
        {
            _options = opts;

           
            ImportResult<DataSerializationWrapper> importResult;
            var searchPatterns = new List<Tuple<String,String>>();

            foreach (var searchPattern in _options.SearchPatterns)
            {
                // Patterns are split on every '=', so exactly one is allowed: "License=MIT" gives
                // two parts, while "License" or "A=B=C" give one or three and abort the run before
                // any input is read.
                var splits = searchPattern.Split('=');
                if (splits.Length != 2)
                {
                    Console.Error.WriteLine($"ERROR: Search pattern in wrong format! Cannot parse: {searchPattern}");
                    return;
                }

                var ruleTuple = new Tuple<String, String>(splits[0], splits[1]);
                searchPatterns.Add(ruleTuple);
            }
          

            // Without an input file the wrapper is read from standard input; ForceImport is passed
            // to either importer.
            if (opts.InputFile != null)
            {
                if (!File.Exists(opts.InputFile))
                {
                    Console.Error.WriteLine("ERROR: File does not exist! (Path: " + opts.InputFile +")");
                    return;
                }
                importResult = Janus.Core.Importers.JsonImporter.Instance.ImportWrapperFromFile(opts.InputFile, opts.ForceImport);
            }
            else
            {
                importResult = Janus.Core.Importers.JsonImporter.Instance.ImportWrapperFromStream(Console.In, opts.ForceImport);
            }

            if (!importResult.OperationSuccessful)
            {
                foreach (var error in importResult.Errors)
                {
                    Console.Error.WriteLine(error);
                }

                return;
            }

            var analyzer = new KeyValueAnalyzer(searchPatterns);
            // Analysis failures are caught so the data is still printed, possibly with only part
            // of the annotations.
            try
            {
                analyzer.ProcessDataWrapper(importResult.Result);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ERROR: During analysis ...");
                Console.Error.WriteLine("Detailed error: " + e.Message);
            }

            try
            {
                DataWorker.Print(importResult.Result.Data,_options);
            }
            catch(Exception e)
            {
                Console.Error.WriteLine("ERROR: During data print ...");
                Console.Error.WriteLine("Detailed error: " + e.Message);
            }
        }

        private static void HandleParseError(IEnumerable<Error> errs)
        {
            Console.Error.WriteLine("ERROR During arguments matching ...");
            foreach(var error in errs)
            {
                Console.Error.WriteLine(error);
            }
        }

  
    }
}
