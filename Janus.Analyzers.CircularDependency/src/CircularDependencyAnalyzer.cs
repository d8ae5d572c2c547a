/*
 * Finds dependency cycles in a graph of DependencyItem objects and marks every member of each
 * cycle with an error annotation. ProcessDataWrapper imports the wrapper by its DataType name and
 * collects start items on dfsToBeAnalysed. StartDependencyAnalysis then runs a depth-first search
 * from each start. DFS, DFSMarkVisited and DFSRemoveFromPath share the path stack, its lookup set
 * and the visited set. A link back onto the current path becomes a cycle, stored once in
 * uniqueCircles. FinalizeAnalysis writes the annotations, so it runs only after every search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Janus.Core.Importers;
using Janus.Core.Models;

namespace Janus.Analyzers.CircularDependency
{
    public class CircularDependencyAnalyzer
    {
        /// <summary>
        /// Cycles keyed by their sorted Id,Version list, so the same cycle reached from another
        /// start or rotation is kept once, in the order first found.
        /// </summary>
        private Dictionary<string, List<DependencyItem>> uniqueCircles =
            new Dictionary<string, List<DependencyItem>>();
        /// <summary>
        /// Enumerated without popping, so start items are searched in reverse of their push order.
        /// </summary>
        private Stack<DependencyItem> dfsToBeAnalysed = new Stack<DependencyItem>(); // items we want to search from
        private Stack<DependencyItem> dfsPath = new Stack<DependencyItem>(); // list of all items on the path
        private HashSet<DependencyItem> dfsPathSetFast = new HashSet<DependencyItem>(); // same as dfsPath, but works faster in the cycle search
        /// <summary>
        /// Never cleared, so an item already searched is not walked again unless it lies on a
        /// cycle found so far, where another cycle through it may start from the current path.
        /// </summary>
        private HashSet<DependencyItem> dfsVisitedDependencies = new HashSet<DependencyItem>(); // hashset for all visited items


        /// <summary>
        /// Chooses the import type by matching DataType against the type-name string of
        /// List&lt;T&gt; for each model. On a null or unknown type, or a failed import, it writes
        /// to stderr and returns without analysing. Otherwise the typed list replaces Data, so the
        /// caller later prints the annotated objects.
        /// </summary>
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
            if (dataWrapper.DataType == null)
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is null, cannot deserialize!");
                return;
            }

            if (dataWrapper.DataType == new List<DependencyItem>().GetType().ToString())
            {
                var res = JsonImporter.Instance.ImportData<IList<DependencyItem>>(dataWrapper);
                if (res.OperationSuccessful)
                {
                    dataWrapper.Data = res.Result;  // It returns a list of DependencyItems anyway ..                   
                    AnalyzeDependencies(res.Result);
                }
                else
                {
                    foreach (var error in res.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }

                    return;
                }
            }
            else if (dataWrapper.DataType == new List<ProjectItem>().GetType().ToString())
            {
                var res = JsonImporter.Instance.ImportData<IList<ProjectItem>>(dataWrapper);
                if (res.OperationSuccessful)
                {
                    dataWrapper.Data = res.Result;  // It returns a list of ProjectItems anyway ..                   
                    AnalyzeProjects(res.Result);
                }
                else
                {
                    foreach (var error in res.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }

                    return;
                }
            }
            else if (dataWrapper.DataType == new List<SolutionItem>().GetType().ToString())
            {
                var res = JsonImporter.Instance.ImportData<IList<SolutionItem>>(dataWrapper);
                if (res.OperationSuccessful)
                {
                    dataWrapper.Data = res.Result;  // It returns a list of SolutionItems anyway ..                   
                    AnalyzeSolutions(res.Result);
                }
                else
                {
                    foreach (var error in res.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }

                    return;
                }
            }
            else
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is unknown, cannot deserialize!");
                return;
            }

            // Start running the circular dependency analysis
            StartDependencyAnalysis();
        }

        private void AnalyzeSolutions(IList<SolutionItem> solutions)
        {
            foreach (var solution in solutions)
            {
                AnalyzeSolution(solution);
            }
        }


        /// <summary>
        /// Only projects with a Link set contribute starts.
        /// </summary>
        private void AnalyzeSolution(SolutionItem solution)
        {
            foreach (var project in solution.Projects)
            {
                if (project.Link != null)
                {
                    AnalyzeProject(project.Link);
                }
            }
        }

        private void AnalyzeProjects(IList<ProjectItem> projects)
        {
            foreach (var project in projects)
            {
                AnalyzeProject(project);
            }
        }

        /// <summary>
        /// Each non-null dependency link becomes a start; the project itself is not a node in the
        /// search.
        /// </summary>
        private void AnalyzeProject(ProjectItem project)
        {
            foreach (var dependency in project.Dependencies)
            {
                if (dependency.Link != null)
                {
                    dfsToBeAnalysed.Push(dependency.Link);
                }
            }
        }

        /// <summary>
        /// Every listed item becomes a start, and DFS runs for each even if an earlier search
        /// visited it.
        /// </summary>
        private void AnalyzeDependencies(IList<DependencyItem> dependencies)
        {
            foreach (var dependency in dependencies)
            {
                dfsToBeAnalysed.Push(dependency);
            }
        }


        /// <summary>
        /// Each DFS undoes its own path marks on return, so the path stack and set are empty before
        /// the next start.
        /// </summary>
        private void StartDependencyAnalysis()
        {
            foreach (var dependencyItem in dfsToBeAnalysed)
            {
                DFS(dependencyItem);
            }

            FinalizeAnalysis();
        }


        /// <summary>
        /// Builds one text per cycle, e.g. B, C, D at version v1 give "Cycle found (B v1)-&gt;(C
        /// v1)-&gt;(D v1)-&gt;" with a trailing arrow. It adds that text as an error to each
        /// member, so an item in two cycles gets two annotations.
        /// </summary>
        private void FinalizeAnalysis()
        {
            foreach (var cycleList in uniqueCircles.Values)
            {
                string pathText = "";
                cycleList.ForEach(x => pathText += $"({x.Id} {x.Version})->");
                string info = $"Cycle found {pathText}";

                foreach (var item in cycleList)
                {
                    // Shared reference !!
                    item.AnnotationInfo.Add(new AnnotationInfoItem()
                    {
                        AnalyzerName = GetType().Name,
                        AnalyzerVersion = Assembly.GetEntryAssembly().GetName().Version,
                        AnalyzerCondition = "Cycle",
                        InformationType = AnnotationInfoItem.InformationLevel.Err,
                        Text = info
                    });
                }
            }
        }


        /**
     * Dfs algorithm, custom for finding all cycles
     * Best explanation found here, at Robert Sedgewick: https://www.youtube.com/watch?v=JcF-tm8SNtI
     */
        private void DFS(DependencyItem startItem)
        {
            // The item stays on the path until all its links are handled, so the path is always
            // the chain from the start to here.
            DFSMarkVisited(startItem);

            foreach (var dependency in startItem.Dependencies)
            {
                var linkedItem = dependency.Link;

                // Recurses into an unvisited link, or into one off the path that lies on a stored
                // cycle, so more cycles through searched items can still be found. Example:
                // A→B→C→D→B; at D, B is on the path, so the else branch records a cycle.
                if (!dfsVisitedDependencies.Contains(linkedItem) ||
                    (!dfsPathSetFast.Contains(linkedItem) && uniqueCircles.Values.Any(cycle => cycle.Contains(linkedItem))))
                {
                    DFS(linkedItem);
                }
                else if (dfsPathSetFast.Contains(linkedItem))
                {
                    var graphCyclePath = GetFullGraphCyclePath(linkedItem);

                    InsertCycleListToDictionary(graphCyclePath);
                }
            }

            DFSRemoveFromPath(startItem);
        }


        private void DFSMarkVisited(DependencyItem item)
        {
            dfsVisitedDependencies.Add(item);
            dfsPath.Push(item);
            dfsPathSetFast.Add(item);
        }

        private void DFSRemoveFromPath(DependencyItem item)
        {
            dfsPath.Pop();
            dfsPathSetFast.Remove(item);
        }

        /// <summary>
        /// The stack enumerates newest first, so the list is reversed to run from start to current,
        /// and items from cycleItem onward form the cycle. Example: path A,B,C,D with D linking to
        /// B gives [B, C, D].
        /// </summary>
        private List<DependencyItem> GetFullGraphCyclePath(DependencyItem cycleItem)
        {
            var fullcyclePath = new List<DependencyItem>();
            var dfsPathToList = dfsPath.ToList();
            dfsPathToList.Reverse();

            bool cycleStart = false;
            foreach (var dependencyItem in dfsPathToList)
            {
                if (!cycleStart && dependencyItem == cycleItem)
                {
                    cycleStart = true;
                }

                if (cycleStart)
                {
                    fullcyclePath.Add(dependencyItem);
                }
            }

            return fullcyclePath;
        }


        /// <summary>
        /// Sorts a copy with DependencyItem's own comparison, so every rotation of one cycle yields
        /// the same key, e.g. "B,v1;C,v1;D,v1;". Later duplicates are dropped.
        /// </summary>
        private void InsertCycleListToDictionary(List<DependencyItem> cycleItems)
        {
            // Create a key from the list, first sort the list so its always in correct order
            string key = "";
            var sortedcycleItems = new List<DependencyItem>(cycleItems);
            sortedcycleItems.Sort();
            sortedcycleItems.ForEach(x => key += $"{x.Id},{x.Version};");

            if (!uniqueCircles.ContainsKey(key))
            {
                uniqueCircles.Add(key, cycleItems);
            }
        }
    }
}
