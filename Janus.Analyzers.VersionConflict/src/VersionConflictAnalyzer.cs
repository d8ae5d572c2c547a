/*
 * Finds components reached in more than one version and adds a warning annotation to each of their
 * dependency items. ProcessDataWrapper picks the element type named in the wrapper, deserializes
 * the list and seeds a breadth-first queue. Dependencies are queued directly, projects through
 * their dependency links, and solutions through project links and then dependency links.
 * StartDependencyAnalysis drains the queue, visits each item once, groups items by Id and then
 * calls FinalizeAnalysis. The queue, visited set and group map are instance fields that are never
 * cleared, so a second call on the same instance keeps the earlier groups and annotates them
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Janus.Core.Importers;
using Janus.Core.Models;
using Janus.Core.Models.Results;

namespace Janus.Analyzers.VersionConflict
{
    /// <summary>
    /// Analyzer walking all reachable dependencies and grouping them by component id.
    /// If a component is used in multiple versions, every one of those dependencies is annotated with a version conflict warning.
    /// </summary>
    public class VersionConflictAnalyzer
    {
        /// <summary>
        /// Maps an Id to the visited items carrying it; a list with items in different versions is
        /// what FinalizeAnalysis flags.
        /// </summary>
        private Dictionary<string, List<DependencyItem>> componentToVersionsMap =
            new Dictionary<string, List<DependencyItem>>();

        /// <summary>
        /// Pending items for the breadth-first walk; the Analyze methods fill it and
        /// StartDependencyAnalysis empties it.
        /// </summary>
        private Queue<DependencyItem> bfsToBeAnalysed = new Queue<DependencyItem>();

        /// <summary>
        /// Items already processed, so shared or cyclic dependency graphs are expanded once per
        /// item; membership uses DependencyItem's own equality.
        /// </summary>
        private HashSet<DependencyItem> bfsVisitedDependencies = new HashSet<DependencyItem>();

       

        /// <summary>
        /// Compares DataType with the ToString of List&lt;DependencyItem&gt;,
        /// List&lt;ProjectItem&gt; and List&lt;SolutionItem&gt;, imports Data again as the matching
        /// list, stores it back in the wrapper and queues its items; a null or unknown type or a
        /// failed import logs to standard error and returns before any traversal.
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
                var dependenciesImportResult = JsonImporter.Instance.ImportData<IList<DependencyItem>>(dataWrapper);
                if (dependenciesImportResult.OperationSuccessful)
                {
                    dataWrapper.Data = dependenciesImportResult.Result;
                    AnalyzeDependencies(dependenciesImportResult.Result);
                }
                else
                {
                    foreach (var importError in dependenciesImportResult.Errors)
                    {
                        Console.Error.WriteLine(importError);
                    }
                    return;
                }
            } else if (dataWrapper.DataType == new List<ProjectItem>().GetType().ToString())
            {
                var projectsImportResult = JsonImporter.Instance.ImportData<IList<ProjectItem>>(dataWrapper);
                if (projectsImportResult.OperationSuccessful)
                {
                    dataWrapper.Data = projectsImportResult.Result;
                    AnalyzeProjects(projectsImportResult.Result);
                } 
                else
                {
                    foreach (var importError in projectsImportResult.Errors)
                    {
                        Console.Error.WriteLine(importError);
                    }
                    return;
                }
            } else if (dataWrapper.DataType == new List<SolutionItem>().GetType().ToString())
            {
                var solutionsImportResult = JsonImporter.Instance.ImportData<IList<SolutionItem>>(dataWrapper);
                if (solutionsImportResult.OperationSuccessful)
                {
                    dataWrapper.Data = solutionsImportResult.Result;
                    AnalyzeSolutions(solutionsImportResult.Result);
                } 
                else
                {
                    foreach (var importError in solutionsImportResult.Errors)
                    {
                        Console.Error.WriteLine(importError);
                    }

                    return;
                }
            }
            else
            {
                Console.Error.WriteLine("ERROR: Datatype in the wrapper is unknown, cannot deserialize!");
                return;
            }

            // Reached only after one of the three typed imports has succeeded.
            StartDependencyAnalysis();
        }


        #region Data analysis

        private void AnalyzeSolutions(IList<SolutionItem> solutions)
        {
            foreach (var solution in solutions)
            {
                AnalyzeSolution(solution);
            }
        }
        /// <summary>
        /// Project edges with a null Link are skipped; each linked project is handled as if listed
        /// directly.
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

        private void AnalyzeProject(ProjectItem project)
        {
            // Only the project's direct dependency links are queued; deeper ones are reached
            // during the walk.
            foreach (var dependency in project.Dependencies)
            {
                if (dependency.Link != null)
                {
                    bfsToBeAnalysed.Enqueue(dependency.Link);
                }
            }
        }

        private void AnalyzeDependencies(IList<DependencyItem> dependencies)
        {
            //right away queue
            foreach (var dependency in dependencies)
            {
                // These items are queued as given, with no Link to follow, since the list already
                // holds dependency items.
                bfsToBeAnalysed.Enqueue(dependency);
            }
        }

        private void StartDependencyAnalysis()
        {
            // An item can be queued more than once before it is dequeued, for example when two
            // projects link the same dependency, so visited status is checked again here.
            while (bfsToBeAnalysed.Any())
            {
                var checkedDependency = bfsToBeAnalysed.Dequeue();
                if (!bfsVisitedDependencies.Contains(checkedDependency))
                {
                    bfsVisitedDependencies.Add(checkedDependency);
                    AnalyzeDependency(checkedDependency);

                    foreach (var edge in checkedDependency.Dependencies)
                    {
                        var destinationDependency = edge.Link;
                        // Skipping targets already visited keeps the queue short; null links are
                        // dropped here.
                        if (destinationDependency != null && !bfsVisitedDependencies.Contains(destinationDependency))
                        {
                            bfsToBeAnalysed.Enqueue(destinationDependency);
                        }
                    }
                }
            }

            // Runs only once the queue is empty, so every reachable item is grouped before any
            // warning is written.
            FinalizeAnalysis();
        }

        private void AnalyzeDependency(DependencyItem dependency)
        {
            // Grouping is by Id alone; FinalizeAnalysis flags a group only when its Version strings
            // differ.
            if (componentToVersionsMap.TryGetValue(dependency.Id, out var equalComponents))
            {
                // Keeps each list free of duplicate items, so FinalizeAnalysis annotates an item
                // only once per call.
                if (!equalComponents.Contains(dependency))
                {
                    equalComponents.Add(dependency);
                }
            }
            else
            {
                equalComponents = new List<DependencyItem>();
                equalComponents.Add(dependency);
                componentToVersionsMap.Add(dependency.Id, equalComponents);
            }
        }


        /// <summary>
        /// Each item of an id reached in more than one version gets one warning naming each version
        /// once, its own included; for versions 1.0 and 2.0 both read "Conflict with 1.0, 2.0".
        /// Calling this again adds the warnings a second time.
        /// </summary>
        public void FinalizeAnalysis()
        {
            foreach (var equalComponents in componentToVersionsMap.Values)
            {
                // Versions are compared with Distinct, so a group holding 1.0, 1.0 and 2.0 yields
                // two versions and is flagged.
                var versions = equalComponents.Select(x => x.Version).Distinct().ToList();
                if (versions.Count > 1)
                {
                    var annotationMessage = "Conflict with " + string.Join(", ", versions);
                    //add annotation to all
                    foreach (var duplicate in equalComponents)
                    {
                        // AnalyzerVersion is read from the entry assembly, that is, the running
                        // program.
                        duplicate.AnnotationInfo.Add(new AnnotationInfoItem()
                        {
                            AnalyzerName = this.GetType().Name,
                            AnalyzerVersion = Assembly.GetEntryAssembly().GetName().Version,
                            AnalyzerCondition = "Version conflict",
                            InformationType = AnnotationInfoItem.InformationLevel.Warn,
                            Text = annotationMessage
                        });
                    }
                }

            }
        }

        #endregion Data analysis
    }
}
