/*
 * Builds DependencyItem graphs for root packages. ParseDependencies gets resolved trees from
 * PyPIWrapper. ProcessDependencyItem walks each tree breadth-first, and
 * AddPyPINodeToDependencyItem creates or reuses the item for each node, fills it from index
 * metadata and links it to its parent with a DependencyEdge that carries the parsed version
 * limits. A static cache keyed by the resolver's name and version lives as long as the process, so
 * a package met again, in the same tree or under another root, becomes the same DependencyItem
 * object and its subtree is not walked a second time.
 */
using Janus.Core.Models;
using Janus.Core.Models.Results;
using Janus.Parsers.PythonPyPi.PyPIAPI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Janus.Parsers.PythonPyPi.Parser
{
    public class PyPIParser
    {
        private PyPIParser()
        {

        }

        static PyPIWrapper _pypiWrapper = PyPIWrapper.Instance;
        /// <summary>
        /// Never cleared, so it also spans separate ParseDependencies calls within one process.
        /// </summary>
        static Dictionary<Tuple<string, string>, DependencyItem> _cachedDependencies = new Dictionary<Tuple<string, string>, DependencyItem>();

        /// <summary>
        /// Returns one item per top-level tree entry, in the resolver's order; when the resolver
        /// fails, its errors are copied and Result is left unset.
        /// </summary>
        public static GenericResult<List<DependencyItem>> ParseDependencies(List<Tuple<string,string>> packages)
        {
            var returnResult = new GenericResult<List<DependencyItem>>();

            var packageDep = _pypiWrapper.GetDepTreeForPackages(packages);
            if (!packageDep.OperationSuccessful)
            {
                returnResult.OperationSuccessful = false;
                returnResult.Errors = packageDep.Errors;
                return returnResult;
            }

            var results = new List<DependencyItem>();
            foreach(var result in packageDep.Result)
            {
                var dependencyItem = ProcessDependencyItem(result);
                results.Add(dependencyItem);
            }

            returnResult.OperationSuccessful = true;
            returnResult.Result = results;

            return returnResult;
        }

        /// <summary>
        /// Returns the root package's item; its descendants hang off it through DependencyEdge
        /// objects rather than being returned separately.
        /// </summary>
        private static DependencyItem ProcessDependencyItem(PyPIDepTreeItem pipgripRoot)
        {
            // The root is the only node queued with this placeholder as parent, so after the loop
            // it holds exactly one edge, and that edge's Link is the root item.
            var placeholderNode = new DependencyItem();

            var toProcess = new Queue<Tuple<PyPIDepTreeItem, DependencyItem>>();
            toProcess.Enqueue(Tuple.Create(pipgripRoot, placeholderNode));            

            while (toProcess.Any())
            {
                var current = toProcess.Dequeue();
                var node = current.Item1;
                var parent = current.Item2;

                // Entries are stored under the resolver's name and version, so a package that the
                // index spells otherwise is still found.
                var keyTuple = new Tuple<string, string>(node.name, node.version);

                //We have already parsed this node, so we can just add it to parent
                if (_cachedDependencies.ContainsKey(keyTuple))
                {
                    // A reused item only gains an edge to this parent; its children are not queued
                    // again, because it already has, or will get from entries still in the queue,
                    // the edges made when it was first met.
                    AddPyPINodeToDependencyItem(node, parent, _cachedDependencies[keyTuple]);
                    continue;
                }

                //Parse node
                var createdNode = AddPyPINodeToDependencyItem(node, parent);

                // Children are queued with the newly created item as parent, so nodes are handled
                // level by level.
                foreach (var item in node.dependencies)
                {
                    toProcess.Enqueue(Tuple.Create(item, createdNode));
                }
            }

            return placeholderNode.Dependencies.First().Link;
        }




        /// <summary>
        /// With parsedNode given, no metadata request is made and only a new edge is added;
        /// otherwise a new item is built, cached and linked.
        /// </summary>
        public static DependencyItem AddPyPINodeToDependencyItem(PyPIDepTreeItem node, DependencyItem parent, DependencyItem parsedNode = null)
        {
            DependencyItem item = null;            
            //Parse Node
            if (parsedNode != null)
            {
                // Just add node to parent, dont construct it again.
                item = parsedNode;
            }
            else
            {                
                item = new DependencyItem();
                // One HTTP request per newly met package and version; failures fall back to the
                // resolver's values below.
                var metadata = _pypiWrapper.GetPackageMetadata(node.name, node.version);
                var packageData = metadata.Result;
                // Without metadata the item keeps the resolver's name and version.
                if (packageData?.info == null)
                {
                    Console.Error.WriteLine($"Error: No metadata for {node.name} {node.version}: {string.Join(" ", metadata.Errors)}");
                    packageData = new PyPIMetadataRoot { info = new PyPIMetadataInfo { name = node.name, version = node.version } };
                }

                // Id and Name come from the metadata name, which may be spelled differently from
                // node.name, while the cache key below uses node.name.
                item.Id = packageData.info.name;
                item.Name = packageData.info.name;
                item.Version = packageData.info.version;
                item.RegistryType = "PyPI";
                item.Description = packageData.info.description;
                item.Summary = packageData.info.summary;
                if (packageData.info.author != null)
                    item.Authors.Add(packageData.info.author);
                // An empty license string is stored as null, so consumers see a single "no
                // license" value.
                item.License = String.IsNullOrEmpty(packageData.info.license) ? null : packageData.info.license;
                item.Link = packageData.info.release_url;
                // Takes the first source-distribution URL, or null when there is none, as with the
                // fallback metadata whose urls list is empty.
                item.PackageDownloadLink = packageData.urls.Where(x => x.packagetype == "sdist").FirstOrDefault()?.url;

                var keyTuple = new Tuple<string, string>(node.name, node.version);
                _cachedDependencies[keyTuple] = item;
            }

            // Parse Version Limits            
            var dependency = new DependencyEdge();
            // Each parent gets its own edge, so one shared item can carry different version limits
            // per parent.
            dependency.Parent = parent;
            dependency.Link = item;


            // "delruns >=2.0.1,>=2.0.4"

            var rawVersion = node.pip_string.Split(",");


            // Only the first comma-separated segment starts with the package name. For "delruns
            // >=2.0.1,>=2.0.4" the segments are "delruns >=2.0.1" and ">=2.0.4"; the first becomes
            // ">=2.0.1" after the name is removed, and both give GreaterOrEqual limits of "2.0.1"
            // and "2.0.4".
            var first = true;
            foreach(var str in rawVersion)
            {
                var raw = str.Trim();
                if (first)
                {
                    first = false;
                    raw = raw.Replace(node.name, "").TrimStart();
                }
                
                // A segment that starts with none of the listed operators, such as a bare name,
                // adds no limit.
                var versionLimit = new VersionLimit();
                // Two-character operators are tested before ">" and "<"; otherwise ">=2.0" would
                // match ">" and leave "=2.0" as the version.
                if (raw.StartsWith(">="))
                {
                    raw = raw.Remove(0, 2);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.GreaterOrEqual;
                } 
                else if (raw.StartsWith("<="))
                {
                    raw = raw.Remove(0, 2);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.LowerOrEqual;
                } 
                else if (raw.StartsWith("=="))
                {
                    raw = raw.Remove(0, 2);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.Equal;
                }
                else if (raw.StartsWith("~="))
                {
                    raw = raw.Remove(0, 2);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.Compatible;
                }
                else if (raw.StartsWith("!="))
                {
                    raw = raw.Remove(0, 2);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.NotEqual;
                }
                else if (raw.StartsWith(">"))
                {
                    raw = raw.Remove(0, 1);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.Greater;
                }
                else if (raw.StartsWith("<"))
                {
                    raw = raw.Remove(0, 1);
                    versionLimit.LimitSymbol = VersionLimit.OperatorType.Lower;
                }
                else
                    continue;                    

                versionLimit.RequiredVersion = raw.Trim();
                dependency.VersionLimits.Add(versionLimit);
            }

            //Save dependencies and continue
            parent.Dependencies.Add(dependency);

            return item;
        }
    }
}
