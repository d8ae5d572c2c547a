/*
 * Turns the dependency trees fetched by PyPIWrapper into linked DependencyItem graphs.
 * ParseDependencies asks the wrapper for one batch of (id, version) pairs and converts each
 * returned root with AddPyPINodeToDependencyItem. That method recurses through nested
 * dependencies, linking each child and parent both ways, and gives a few extras_name values
 * special handling. A failed fetch yields a failed result with a null list and the wrapper's error
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using Janus.Core.Models.Results;
using Janus.Core.Models;
using Janus.Parsers.PythonPyPi.PyPIAPI;

namespace Janus.Parsers.PythonPyPi.Parser
{
    public class PyPIParser
    {
        /// <summary>
        /// Roots are converted with a null parent, so they have no Parents. The wrapper removes
        /// packages it serves from its cache, so the caller's list can come back shorter.
        /// </summary>
        public static GenericResult<List<DependencyItem>> ParseDependencies(List<System.Tuple<string,string>> packages)
        {
            var depTreeResult = PyPIWrapper.Instance.GetDepTreeForPackages(packages);

            if (depTreeResult.Success == false)
            {
                return new GenericResult<List<DependencyItem>>(null, false, depTreeResult.Error);
            }

            var parsedNodes = new List<DependencyItem>();
            foreach (var node in depTreeResult.Item)
            {
                parsedNodes.Add(AddPyPINodeToDependencyItem(node, null));
            }

            return new GenericResult<List<DependencyItem>>(parsedNodes, true, "Success");
        }

		/// <summary>
		/// When parsedNode is given, node is merged into it instead of creating a new item; each
		/// of node's dependencies becomes a child item of its own.
		/// </summary>
		public static DependencyItem AddPyPINodeToDependencyItem(PyPIDepTreeItem node, DependencyItem parent, DependencyItem parsedNode = null)
        {
            /// If it's null, we shouldn't have been called
            if(node == null)
            {
                // Returns whatever was passed as parsedNode. That is null for the recursive calls
                // made on a missing extra dependency, and those callers ignore the return value.
                return parsedNode;
            }

            if(parsedNode == null)
            {
                parsedNode = new DependencyItem
                {
                    Identifier = node.name,
                    Version = node.version
                };
                if (parent != null)
                {
                    parsedNode.Parents.Add(parent);
                    parent.Dependencies.Add(parsedNode);
                }
            }

            // For node "x" with dependencies [a 1.0, b 2.0] and extras_name "extra==socks", b is
            // added here as a child of x. The loop below then adds a and skips b, which already
            // matches by name and version.
            switch(node.extras_name)
            {
                default:
                    break;
                case "spec":
                    parsedNode.Version = node.version;
                    break;
                case "extra==tls":
                    parsedNode.Meta.Add(node.extras_name, node.pip_string);
                    break;
                case "extra==security":
                    // A missing dependency for this extra adds nothing.
                    AddPyPINodeToDependencyItem(node.dependencies?.ElementAtOrDefault(1), parsedNode);
                    break;
                case "extra==socks":
                    AddPyPINodeToDependencyItem(node.dependencies?.ElementAtOrDefault(1), parsedNode);
                    break;
                case "extra==brotli":
                    AddPyPINodeToDependencyItem(node.dependencies?.ElementAtOrDefault(0), parsedNode);
                    break;
            }

            // Every dependency not yet added for an extra becomes a child; null adds none.
            foreach (var dependency in node.dependencies ?? new List<PyPIDepTreeItem>())
            {
                // Because children are matched by name and version, a dependency listed twice
                // yields only one child.
                if (!parsedNode.Dependencies.Any(x => x.Identifier == dependency.name && x.Version == dependency.version))
                {
                    AddPyPINodeToDependencyItem(dependency, parsedNode);
                }
            }

            return parsedNode;
        }
    }
}
