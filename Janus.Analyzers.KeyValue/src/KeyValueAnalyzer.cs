/*
 * Annotates dependency graph nodes that match Key=Value search patterns; only the License key has
 * matching logic. ProcessDataWrapper deserializes the wrapper's JSON as a list of dependencies,
 * projects or solutions, writes the typed list back into the wrapper and queues the root
 * dependencies reached through non-null links. StartDependencyAnalysis then drains the queue
 * breadth-first, analysing each dependency once against every pattern. A match adds an
 * AnnotationInfoItem to the dependency and is recorded per node so it is not added twice. The
 * queue, visited set and match record persist on the instance, so a later call skips nodes already
 * visited.
 */
using Janus.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Janus.Analyzers.KeyValue
{
    public class KeyValueAnalyzer
    {
        /// <summary>
        /// Patterns as (key, value) pairs; the constructor replaces this empty list with the
        /// caller's list, held by reference.
        /// </summary>
        private IList<Tuple<String,String>> _searchPatterns = new List<Tuple<String, String>>();

        /// <summary>
        /// Per dependency, the patterns already matched; Tuple compares by its items, so an equal
        /// pattern given twice on the command line counts as one entry.
        /// </summary>
        private Dictionary<DependencyItem, HashSet<Tuple<String, String>>> markedNodes = new Dictionary<DependencyItem, HashSet<Tuple<String, String>>>();
        /// <summary>
        /// Breadth-first work list; roots are enqueued by the Analyze* methods and children by
        /// StartDependencyAnalysis.
        /// </summary>
        private Queue<DependencyItem> bfsToBeAnalysed = new Queue<DependencyItem>();
        /// <summary>
        /// Dependencies already analysed; checked both on enqueue and on dequeue to stop cycles and
        /// repeated visits.
        /// </summary>
        private HashSet<DependencyItem> bfsVisitedDependencies = new HashSet<DependencyItem>();


        public KeyValueAnalyzer(IList<Tuple<String, String>> searchPatterns)
        {
            _searchPatterns = searchPatterns;
        }

        /// <summary>
        /// Chooses the deserialization target by comparing DataType with the runtime type name of a
        /// List of each model type, so the wrapper must carry that exact string. On a null or
        /// unknown type or a failed import it writes to stderr and returns before the traversal,
        /// leaving Data unchanged.
        /// </summary>
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
            if (dataWrapper.DataType == null)
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is null, cannot deserialize!");
                return;
            }
            else if (dataWrapper.DataType == (new List<DependencyItem>()).GetType().ToString())
            {
                var deserializationResult = Janus.Core.Importers.JsonImporter.Instance.ImportData<IList<DependencyItem>>(dataWrapper);
                if (deserializationResult.OperationSuccessful)
                {
                    // Replacing Data with the deserialized objects lets the annotations added
                    // during traversal show up when the caller prints the wrapper's Data.
                    dataWrapper.Data = deserializationResult.Result;
                    AnalyzeDependencies(deserializationResult.Result);
                }
                else
                {
                    foreach (var error in deserializationResult.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }
                    return;
                }

            }
            else if (dataWrapper.DataType == (new List<ProjectItem>()).GetType().ToString())
            {
                var deserializationResult = Janus.Core.Importers.JsonImporter.Instance.ImportData<IList<ProjectItem>>(dataWrapper);
                if (deserializationResult.OperationSuccessful)
                {
                    dataWrapper.Data = deserializationResult.Result;
                    AnalyzeProjects(deserializationResult.Result);
                }
                else
                {
                    foreach (var error in deserializationResult.Errors)
                    {
                        Console.Error.WriteLine(error);
                    }
                    return;
                }

            }
            else if (dataWrapper.DataType == (new List<SolutionItem>()).GetType().ToString())
            {
                var deserializationResult = Janus.Core.Importers.JsonImporter.Instance.ImportData<IList<SolutionItem>>(dataWrapper);
                if (deserializationResult.OperationSuccessful)
                {
                    dataWrapper.Data = deserializationResult.Result;
                    AnalyzeSolutions(deserializationResult.Result);
                }
                else
                {
                    foreach (var error in deserializationResult.Errors)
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

            // Reached only after one of the branches above seeded the queue; every failure path
            // returned earlier.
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
        /// Projects are reached through their edge links; edges whose Link is null are skipped
        /// rather than dereferenced.
        /// </summary>
        private void AnalyzeSolution(SolutionItem solution)
        {
            foreach (var projectEdge in solution.Projects)
            {
                if (projectEdge.Link != null)
                {
                    AnalyzeProject(projectEdge.Link);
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
        /// Only seeds the queue with the project's direct dependencies; the project item itself is
        /// not annotated, and deeper dependencies are found during the traversal.
        /// </summary>
        private void AnalyzeProject(ProjectItem project)
        {
            foreach (var dependencyEdge in project.Dependencies)
            {
                if (dependencyEdge.Link != null)
                {
                    bfsToBeAnalysed.Enqueue(dependencyEdge.Link);
                }
            }
        }

        /// <summary>
        /// Each listed dependency becomes a root even if it is also a child of another; the visited
        /// set drops the repeat later.
        /// </summary>
        private void AnalyzeDependencies(IList<DependencyItem> dependencies)
        {
            foreach (var dependency in dependencies)
            {
                bfsToBeAnalysed.Enqueue(dependency);
            }
        }


        /// <summary>
        /// A node can sit in the queue more than once when two parents reach it before it is
        /// visited, so the visited check is repeated after dequeue. Example: A and B both depend on
        /// C; C is enqueued from each, the first dequeue analyses it and the second is dropped.
        /// </summary>
        private void StartDependencyAnalysis()
        {
            while (bfsToBeAnalysed.Any())
            {
                var currentDependency = bfsToBeAnalysed.Dequeue();

                if (!bfsVisitedDependencies.Contains(currentDependency))
                {
                    bfsVisitedDependencies.Add(currentDependency);

                    AnalyzeDependency(currentDependency);

                    // Discover next
                    foreach (var dependency in currentDependency.Dependencies)
                    {
                        var nextDependency = dependency.Link;

                        if(nextDependency != null)
                        {
                            if (!bfsVisitedDependencies.Contains(nextDependency))
                            {
                                bfsToBeAnalysed.Enqueue(nextDependency);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Only a License key is acted on; patterns with any other key never match. The value
        /// "null" matches a dependency whose License is null; otherwise the value must equal
        /// License exactly and case-sensitively, so License=MIT does not match "mit".
        /// </summary>
        private void AnalyzeDependency(DependencyItem dependency)
        {
            foreach(Tuple<String,String> searchPattern in _searchPatterns)
            {
                if (!IsDependencyAlreadyMatched(dependency, searchPattern))
                {
                    if (searchPattern.Item1 == "License")
                    {
                        if (searchPattern.Item2 == "null" && dependency.License == null)
                        {
                            // The condition text rebuilds the Key=Value form, and the version
                            // comes from the entry assembly, the running executable.
                            dependency.AnnotationInfo.Add(new AnnotationInfoItem()
                            {
                                AnalyzerName = this.GetType().Name,
                                AnalyzerVersion = Assembly.GetEntryAssembly().GetName().Version,
                                AnalyzerCondition = $"{searchPattern.Item1}={searchPattern.Item2}",
                                InformationType = AnnotationInfoItem.InformationLevel.Info,
                                Text = "Match found!"
                            });

                            MarkTheDependencyMatched(dependency, searchPattern);
                        }
                        else if (searchPattern.Item2 == dependency.License)
                        {
                            dependency.AnnotationInfo.Add(new AnnotationInfoItem()
                            {
                                AnalyzerName = this.GetType().Name,
                                AnalyzerVersion = Assembly.GetEntryAssembly().GetName().Version,
                                AnalyzerCondition = $"{searchPattern.Item1}={searchPattern.Item2}",
                                InformationType = AnnotationInfoItem.InformationLevel.Info,
                                Text = "Match found!"
                            });

                            MarkTheDependencyMatched(dependency, searchPattern);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the node's set on its first match; HashSet.Add ignores a pattern already
        /// present.
        /// </summary>
        private void MarkTheDependencyMatched(DependencyItem dependency, Tuple<String, String> searchPattern)
        {

            if (markedNodes.TryGetValue(dependency, out var matchedPatterns))
            {
                matchedPatterns.Add(searchPattern);
            }
            else
            {
                markedNodes.Add(dependency, new HashSet<Tuple<string, string>>());
                markedNodes[dependency].Add(searchPattern);
            }
        }

        /// <summary>
        /// False both when the node has no entry and when its set lacks the pattern.
        /// </summary>
        private bool IsDependencyAlreadyMatched(DependencyItem dependency, Tuple<String, String> searchPattern)
        {
            if(markedNodes.TryGetValue(dependency, out var matchedPatterns))
            {
                if (matchedPatterns.Contains(searchPattern))
                {
                    return true;
                }
            }
            return false;
        }

    }

}
