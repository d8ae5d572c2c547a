using System.Collections.Generic;
using Janus.Core.Models.Results;
using Janus.Core.Models;
using Janus.Parsers.PythonPyPi.PyPIAPI;

namespace Janus.Parsers.PythonPyPi.Parser
{
    public class PyPIParser
    {
        /// <summary>
        /// Fails as a whole when the wrapper fails; otherwise returns one item per returned root
        /// node, in the order returned.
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
		/// When parsedNode is given, node is merged into it instead of creating a new item, so the
		/// recursive calls that pass parsedNode twice fold child data into the same item.
		/// </summary>
		public static DependencyItem AddPyPINodeToDependencyItem(PyPIDepTreeItem node, DependencyItem parent, DependencyItem parsedNode = null)
        {
            /// If it's null, we shouldn't have been called
            if(node == null)
            {
                return parsedNode;
            }

            if(parsedNode == null)
            {
                parsedNode = new DependencyItem
                {
                    Identifier = node.name,
                    Version = node.version
                };
                // Links both ways, so the graph has cycles between parent and child.
                if (parent != null)
                {
                    parsedNode.Parents.Add(parent);
                    parent.Dependencies.Add(parsedNode);
                }
            }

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
                    // Indexing throws if dependencies is null or too short for this extra.
                    parsedNode = AddPyPINodeToDependencyItem(node.dependencies[1], parsedNode);
                    break;
                case "extra==socks":
                    parsedNode = AddPyPINodeToDependencyItem(node.dependencies[1], parsedNode);
                    break;
                case "extra==brotli":
                    parsedNode = AddPyPINodeToDependencyItem(node.dependencies[0], parsedNode);
                    break;
            }

            // Only counts of one or five are followed; every other count, including null, adds no
            // children.
            switch (node.dependencies?.Count)
            {
                case 1:
                    parsedNode = AddPyPINodeToDependencyItem(node.dependencies[0], parsedNode, parsedNode);
                    break;

                case 5:
                    parsedNode = AddPyPINodeToDependencyItem(node.dependencies[4], parsedNode, parsedNode);
                    break;

                default:
                    break;
            }

            return parsedNode;
        }
    }
}
