/*
 * Counts the distinct packages reachable from an imported dependency, project or solution list,
 * and how many of them carry annotation info. ProcessDataWrapper picks a deserializer from the
 * wrapper's DataType string. The Analyze* methods only enqueue root dependencies: solutions go
 * through their linked projects, and projects go through their linked dependencies.
 * StartDependencyAnalysis then walks the graph breadth-first over the shared queue and visited
 * set, and FinalizeAnalysis turns the collected set into the two counts. Nothing resets the queue
 * or the sets, so further calls on the same instance add to them.
 */
using Janus.Core.Importers;
using Janus.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Janus.Analyzers.Counter
{
    public class CounterAnalyzer
    {
        /// <summary>
        /// A new one is created at the start of each traversal. It stays null if ProcessDataWrapper
        /// returns before reaching the traversal.
        /// </summary>
        public AnalysisResultModel AnalyzerResult { get; set; }

        //HasSet used to get an unqiue set of dependecies 
        private HashSet<DependencyItem> packagesUniqueSet = new HashSet<DependencyItem>();

        //Queue (FIFO) data structure used for performinng a BFS to traverse the dependencies graph 
        private Queue<DependencyItem> bfsToBeAnalysed = new Queue<DependencyItem>();
        /// <summary>
        /// Stops a node from being expanded twice in diamond-shaped or cyclic graphs; membership
        /// follows DependencyItem's Equals/GetHashCode.
        /// </summary>
        private HashSet<DependencyItem> bfsVisitedDependencies = new HashSet<DependencyItem>();

        /// <summary>
        /// On success the typed list is written back into dataWrapper.Data, so the caller's wrapper
        /// holds deserialized objects afterwards. Any failure is reported on stderr and returns
        /// without running the traversal.
        /// </summary>
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
            if (dataWrapper.DataType == null)
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is null, cannot deserialize!");
                return;
            }

            //0. Deserialize first depdending on the data type
            if (dataWrapper.DataType == new List<DependencyItem>().GetType().ToString())
            {
                // DataType must equal the Type.ToString() of the list type exactly, e.g.
                // System.Collections.Generic.List`1[...DependencyItem]. A string naming IList or
                // any other collection type falls through to the unknown branch.
                var depImporting = (JsonImporter.Instance.ImportData<IList<DependencyItem>>(dataWrapper));
                if (depImporting.OperationSuccessful)
                {
                    dataWrapper.Data = depImporting.Result;
                    AnalyzeDependencies(depImporting.Result);
                }
                else
                {
                    foreach(var e in depImporting.Errors)
                    {
                        Console.Error.WriteLine(e);
                    }
                    return;
                }
            }
            else if(dataWrapper.DataType == new List<ProjectItem>().GetType().ToString())
            {
                var projImporting = (JsonImporter.Instance.ImportData<IList<ProjectItem>>(dataWrapper));
                if (projImporting.OperationSuccessful)
                {
                    dataWrapper.Data = projImporting.Result;
                    AnalyzeProjects(projImporting.Result);
                }
                else
                {
                    foreach (var e in projImporting.Errors)
                    {
                        Console.Error.WriteLine(e);
                    }
                    return;
                }
            }
            else if(dataWrapper.DataType == new List<SolutionItem>().GetType().ToString())
            {
                var solImporting = (JsonImporter.Instance.ImportData<IList<SolutionItem>>(dataWrapper));
                if (solImporting.OperationSuccessful)
                {
                    dataWrapper.Data = solImporting.Result;
                    AnalyzeSolutions(solImporting.Result);
                }
                else
                {
                    foreach (var e in solImporting.Errors)
                    {
                        Console.Error.WriteLine(e);
                    }
                    return;
                }
            }
            else
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is unknown, cannot deserialize!");
                return;
            }

            //1. Start the analysis - performed over the dependencies 
            StartDependencyAnalysis();
        }

        private void AnalyzeSolutions(IList<SolutionItem> solutions)
        {
            foreach (var sol in solutions)
            {
                AnalyzeSolution(sol);
            }
        }

        /// <summary>
        /// Projects whose Link is null are skipped, so only linked project entries contribute
        /// dependencies.
        /// </summary>
        private void AnalyzeSolution(SolutionItem solution)
        {
            //Get the projects for this solution
            foreach(var proj in solution.Projects)
            {
                if(proj.Link != null )
                {
                    AnalyzeProject(proj.Link);
                }
            }
        }

        private void AnalyzeProjects(IList<ProjectItem> projects)
        {
            foreach (var proj in projects)
            {
                AnalyzeProject(proj);
            }
        }

        /// <summary>
        /// Only direct dependencies with a resolved Link are queued here; deeper ones are reached
        /// later by the breadth-first walk.
        /// </summary>
        private void AnalyzeProject(ProjectItem project)
        {
            foreach (var dep in project.Dependencies)
            {
                if(dep.Link != null)
                {
                    bfsToBeAnalysed.Enqueue(dep.Link);
                }
            }
        }

        /// <summary>
        /// Each listed dependency becomes a root, even if it also appears as another item's child;
        /// the visited set later collapses such repeats.
        /// </summary>
        private void AnalyzeDependencies(IList<DependencyItem> dependencies)
        {
            foreach(var dep in dependencies)
            {
                bfsToBeAnalysed.Enqueue(dep);
            }
        }

        //BFS for analysis
        private void StartDependencyAnalysis()
        {
            // Replaces any earlier result object, but the counts are rebuilt from
            // packagesUniqueSet, which still holds items from earlier runs on this instance.
            AnalyzerResult = new AnalysisResultModel();

            while (bfsToBeAnalysed.Any())
            {
                var dep = bfsToBeAnalysed.Dequeue();

                // Example: roots A and B both depend on C. A and B are dequeued, and each enqueues
                // C, because C is not yet visited when B is processed. The first C is counted and
                // the second is skipped here, giving UniquePackagesCount 3.
                if (!bfsVisitedDependencies.Contains(dep))
                {
                    //Mark the visited dependency
                    bfsVisitedDependencies.Add(dep);

                    //Add to the hashmap for the unqiue set
                    AnalyzeDependency(dep);

                    //Enqueue the packages dependencies
                    foreach (var child in dep.Dependencies)
                    {
                        //Get the child dependency link
                        var childDep = child.Link;

                        //Check if the dependecny link exists and if it wasnt visited yet
                        if ( childDep != null && !bfsVisitedDependencies.Contains(childDep) )
                        {
                            // Children are not marked visited when enqueued, so duplicates can sit
                            // in the queue; the check on dequeue keeps each one processed once.
                            bfsToBeAnalysed.Enqueue(childDep);
                        }
                    }
                }
            }

            //FinaLize the analysis
            FinalizeAnalysis();
        }

        /// <summary>
        /// Adding an item already present leaves the HashSet unchanged, so the set only grows with
        /// new packages.
        /// </summary>
        private void AnalyzeDependency(DependencyItem dependency)
        {
            packagesUniqueSet.Add(dependency);
        }

        /// <summary>
        /// Increments the current AnalyzerResult, which must be non-null. Example: a set of A with
        /// two annotations and B with none yields 2 unique and 1 annotated.
        /// </summary>
        public void FinalizeAnalysis()
        {
            foreach (var dep in packagesUniqueSet)
            {
                //Annotated packages
                if(dep.AnnotationInfo.Count > 0)
                {
                    AnalyzerResult.AnnotatedUniquePackagesCount++;
                }

                //Add the result to the package count
                AnalyzerResult.UniquePackagesCount++;
            }
        }
    }
}
