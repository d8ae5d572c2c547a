/*
 * Fetches PyPI dependency trees and package metadata by running curl through Utils.BashCall and
 * deserializing its standard output. Results are kept in per-process caches that are looked up by
 * id concatenated with version. One lazily created instance serves all callers. Both fetches read
 * Program.options, so the options must be parsed before the first call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using Janus.Core.Models.Results;
using Janus.Core.Utils;
using Janus.Parsers.PythonPyPi.PyPIAPI;

namespace Janus.Parsers.PythonPyPi.PyPIAPI
{
    internal class PyPIWrapper
    {
        private static readonly object lockObj = new object();
        private static PyPIWrapper instance = null;

        public static PyPIWrapper Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists; the inner check stops
                // two threads that both saw null from creating two instances.
                if(instance == null)
                {
                    lock(lockObj)
                    {
                        if(instance == null)
                        {
                            instance = new PyPIWrapper();
                        }
                    }
                }
                return instance;
            }
        }

        public static string DefaultPyPIAddress { get; } = "https://pypi.org/simple";

        private Dictionary<string, PyPIMetadataRoot> metadataCache = new Dictionary<string, PyPIMetadataRoot>();
        /// <summary>
        /// Filled using the keys of the curl output's JSON object but read using id plus version,
        /// so an entry is reused only when an output key has that form.
        /// </summary>
        private ConcurrentDictionary<string, List<PyPIDepTreeItem>> depGraphCache = new ConcurrentDictionary<string, List<PyPIDepTreeItem>>();
        private PyPIWrapper() { }

        /// <summary>
        /// Percent-encodes a value, so "a b" becomes "a%20b"; null becomes an empty string.
        /// </summary>
        private static string Escape(string value) => Uri.EscapeDataString(value ?? string.Empty);

        private string GetDepTreeCallString(List<Tuple<string, string>> packages)
        {
            // For [("pkg", "1.0")] this builds: curl "<RepositoryURL>" 'print_pypi_json([(256,
            // "pkg", "1.0")])', with one tuple per package joined by ", ".
            return "curl \"" + Program.options.RepositoryURL + "\" " + $"'print_pypi_json([{string.Join(", ", packages.ConvertAll<string>(tuple => $"(256, \"{Escape(tuple.Item1)}\", \"{Escape(tuple.Item2)}\")"))}])'";
        }

        public GenericResult<List<PyPIDepTreeItem>> GetDepTreeForPackages(List<Tuple<string, string>> packages)
        {
            var depTrees = new List<PyPIDepTreeItem>();
            var runCall = true;

            // Iterates a copy because cached entries are removed from the caller's list, which the
            // caller therefore sees shortened. The noCacheDir option leaves the cache unread.
            foreach (var package in packages.ToArray())
            {
                if (!Program.options.DisableCacheDir && depGraphCache.ContainsKey(package.Item1 + package.Item2))
                {
                    depTrees.AddRange(depGraphCache[package.Item1 + package.Item2]);
                    packages.Remove(package);
                }
            }
            // The call is skipped only when every package came from the cache and at least one
            // tree was found. If there are no packages, or the cached lists are all empty, curl
            // still runs.
            if (packages.Count == 0 && depTrees.Count > 0)
            {
                runCall = false;
            }

            // When the call is skipped, the exit code of 0 lets control reach the success return.
            var callResult = runCall ? Utils.BashCall(GetDepTreeCallString(packages)) : (0, string.Empty, string.Empty);

            /// The call didn't work, so we should report a failure
            if (callResult.ExitCode != 0)
            {
                return new GenericResult<List<PyPIDepTreeItem>>(null, false, $"PyPI API Curl call returned non-zero code '{callResult.ExitCode}', error message: '{callResult.Item3}'");
            }
            if(runCall)
            {
                // Each key's list is appended in output order; TryAdd keeps the first list cached
                // for a key.
                var deserializeData = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, List<PyPIDepTreeItem>>>(callResult.ColStdOut);
                foreach (var entry in deserializeData)
                {
                    depGraphCache.TryAdd(entry.Key, entry.Value);
                    depTrees.AddRange(entry.Value);
                }
            }

            return new GenericResult<List<PyPIDepTreeItem>>(depTrees, true, "Success");
        }

        public GenericResult<PyPIMetadataRoot> GetPackageMetadata(string id, string version)
        {
            if(metadataCache.ContainsKey(id + version))
            {
                return new GenericResult<PyPIMetadataRoot>(metadataCache[id + version]);
            }

            // The JSON API is on the scheme, host and port of the repositoryUrl option.
            var callResult = Utils.BashCall("curl \"" + new Uri(Program.options.RepositoryURL).GetLeftPart(UriPartial.Authority) + $"/pypi/{Escape(id)}/{Escape(version)}/json\" -sS");

            /// The call didn't work, so we should report a failure
            if (callResult.ExitCode != 0)
            {
                return new GenericResult<PyPIMetadataRoot>(null, false, $"PyPI API Curl call returned non-zero code '{callResult.ExitCode}', error message: '{callResult.Item3}'");
            }

            var deserializeData = System.Text.Json.JsonSerializer.Deserialize<PyPIMetadataRoot>(callResult.ColStdOut);

            // A response is cached only after a zero exit code, so a failed fetch is retried on
            // the next call.
            metadataCache.Add(id + version, deserializeData);

            return new GenericResult<PyPIMetadataRoot>(deserializeData, true, "Success");

        }
    }
}
