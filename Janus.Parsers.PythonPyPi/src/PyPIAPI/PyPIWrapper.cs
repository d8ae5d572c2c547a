/*
 * Handles all outside access for the parser. GetDepTreeForPackages runs the pipgrip command as a
 * child process and deserializes the JSON tree it prints. GetPackageMetadata fetches one release's
 * metadata over HTTP. Both read Program.options, so the options must be set before either is
 * called, and the failures they catch come back in a GenericResult with error messages rather than
 * as exceptions. Instance creates one shared wrapper on first use.
 */
using Janus.Core.Models.Results;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Janus.Parsers.PythonPyPi.PyPIAPI
{
    class PyPIWrapper
    {
        private static PyPIWrapper _instance = null;

        public static string DefaultPyPIAddress { get; } = "https://pypi.org/simple";

        PyPIWrapper() { }

        public static PyPIWrapper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PyPIWrapper();
                }

                return _instance;
            }
        }   
                
        public GenericResult<List<PyPIDepTreeItem>> GetDepTreeForPackages(List<Tuple<string, string>> packages)
        {
            var result = new GenericResult<List<PyPIDepTreeItem>>();

            // UseShellExecute is false so the output streams can be redirected; the command is
            // started by name, so it has to be found on the PATH.
            var startInfo = new ProcessStartInfo("pipgrip");
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.ArgumentList.Add("--tree");
            startInfo.ArgumentList.Add("--json");
            // The index, cache and depth options are pipgrip's own, handed on as given.
            startInfo.ArgumentList.Add("--index-url");
            startInfo.ArgumentList.Add(Program.options.RepositoryURL);
            if (Program.options.DisableCacheDir)
            {
                startInfo.ArgumentList.Add("--no-cache-dir");
            }
            startInfo.ArgumentList.Add("--max-depth");
            startInfo.ArgumentList.Add(Program.options.SearchDepth.ToString());
            foreach (var package in packages)
            {
                // Every root is pinned exactly: ("foo", "1.0") becomes "foo==1.0".
                startInfo.ArgumentList.Add(package.Item1 + "==" + package.Item2);
            }

            using (Process process = new Process())
            {
                string output = "";
                string error = "";
                int exitCode = -1;
                process.StartInfo = startInfo;
                try
                {
                    process.Start();

                    // Standard error is drained in the background while standard output is read,
                    // so a full stderr pipe cannot stall the child while this thread waits on
                    // stdout.
                    var errorReading = process.StandardError.ReadToEndAsync();
                    output = process.StandardOutput.ReadToEnd();

                    process.WaitForExit();

                    exitCode = process.ExitCode;

                    // The background read completes once the process has exited and closed the
                    // stream.
                    error = errorReading.Result;
                }
                catch (Exception e)
                {
                    // Any exception from starting or reading the process ends up here and is
                    // reported with the not-installed message plus the exception text.
                    result.OperationSuccessful = false;
                    result.Errors.Add("Error: Cant find pipgrip, probably not installed or not in the path!");
                    result.Errors.Add(e.Message);
                    return result;
                }

                // A non-zero exit, or the initial -1 if ExitCode was never read, is treated as
                // failure, and the captured stderr text is attached.
                if (exitCode != 0)
                {
                    result.OperationSuccessful = false;
                    result.Errors.Add("Error: pipgrip ended with non zero exit code!");
                    result.Errors.Add(error);
                    return result;
                }

                try
                {
                    // stdout has to be a JSON array of tree items, one per top-level package.
                    result.Result = JsonConvert.DeserializeObject<List<PyPIDepTreeItem>>(output);
                    result.OperationSuccessful = true;

                    return result;
                }
                catch (Exception e)
                {
                    result.OperationSuccessful = false;
                    // The message embeds the captured stderr text, not the stdout that failed to
                    // parse.
                    result.Errors.Add("Error: cannot deserialize result of pipgrip! (Result: " + error + ")");
                    result.Errors.Add(e.Message);
                    return result;
                }                
            }
        }

        /// <summary>
        /// Fetches release metadata from the JSON API for an exact id and version, on the scheme,
        /// host and port of the repository URL that the resolver used.
        /// </summary>
        public GenericResult<PyPIMetadataRoot> GetPackageMetadata(string id, string version)
        {
            var result = new GenericResult<PyPIMetadataRoot>();

            var url = new Uri(Program.options.RepositoryURL).GetLeftPart(UriPartial.Authority) + "/pypi/" + id + "/" + version + "/json";

            var data = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            // HTTP and connection errors throw from GetResponse and become a failed result.
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            data = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // Only WebException is caught here; other exceptions thrown by the request
                // propagate to the caller.
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
                return result;
            }

            try
            {
                // A parse failure leaves Result unset, and the parser then falls back to the
                // resolver's name and version.
                result.Result = JsonConvert.DeserializeObject<PyPIMetadataRoot>(data);
                result.OperationSuccessful = true;
            }
            catch (Exception e)
            {
                result.OperationSuccessful = false;
                result.Errors.Add(e.Message);
            }

            return result;
        }
    }
}
