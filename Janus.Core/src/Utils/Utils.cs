/*
 * Extension methods that walk a DependencyItem graph through each edge's Link, skipping edges
 * whose Link is null.
 */
using Janus.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Janus.Core.Utils
{
    public static class Utils
    {
        /// <summary>
        /// Visits only the immediate children, passing each child with the edge that reaches it.
        /// </summary>
        public static void ForEachDirectSubDependency(this DependencyItem item, Action<DependencyItem, DependencyEdge> lambdaAction)
        {
            foreach (var edge in item.Dependencies)
            {
                if (edge.Link != null)
                    lambdaAction(edge.Link, edge);
            }
        }

        /// <summary>
        /// Breadth-first walk in which each reachable node's edges are expanded once, with nodes
        /// compared by reference. The action still fires for edges into nodes already seen or
        /// queued, so shared nodes and cycles are reported without looping. For A→B, A→C and B→C,
        /// the calls are (A,AB,B), (A,AC,C) and (B,BC,C), and C is expanded once.
        /// </summary>
        public static void ForEachSubDependencyEdgeBfs(this DependencyItem item, Action<DependencyItem, DependencyEdge, DependencyItem> lambdaAction)
        {
            Queue<DependencyItem> queue = new Queue<DependencyItem>();
            HashSet<DependencyItem> visited = new HashSet<DependencyItem>();

            queue.Enqueue(item);

            while (queue.Any())
            {
                var cItem = queue.Dequeue();
                if (visited.Contains(cItem))
                    continue;

                visited.Add(cItem);

                foreach (var dependency in cItem.Dependencies)
                {
                    var child = dependency.Link;
                    // Failsafe for edges with null links
                    if (child == null)
                        continue;

                    // If we hit a node we already know about
                    if (visited.Contains(child))
                        lambdaAction(cItem, dependency, child);
                    // If we are already planning to visit this node
                    else if (queue.Contains(child))
                        lambdaAction(cItem, dependency, child);
                    else
                    {    // First time we hit this node
                        lambdaAction(cItem, dependency, child);
                        // Enqueuing only here keeps each node in the queue at most once.
                        queue.Enqueue(child);
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every reachable node and edge once each. Nodes enter only through callbacks, so
        /// an item with no non-null edges returns two empty lists, without even itself.
        /// </summary>
        public static Tuple<List<DependencyItem>, List<DependencyEdge>> GetUniqueNodesAndEdges(this DependencyItem item)
        {
            HashSet<DependencyItem> deps = new HashSet<DependencyItem>();
            HashSet<DependencyEdge> edges = new HashSet<DependencyEdge>();

            item.ForEachSubDependencyEdgeBfs((source, edge, child) =>
            {
                deps.Add(source);
                deps.Add(child);
                edges.Add(edge);
            });

            return Tuple.Create(deps.ToList(), edges.ToList());
        }
    }
}
