/*
 * Contract for analyzers that examine a solution, project or dependency, singly or as a list, and
 * report through an AnalysisResult.
 */
using System.Collections.Generic;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using AnalysisResult = Janus.Core.Models.Results.AnalysisResult;

namespace Janus.Core.Interfaces
{
    public interface IAnalyzer
    {
        AnalysisResult AnalyzeSolution(SolutionItem solutionToAnalyze);
        /// <summary>
        /// Each list overload returns one AnalysisResult covering the whole list.
        /// </summary>
        AnalysisResult AnalyzeSolutions(List<SolutionItem> solutionsToAnalyze);
        AnalysisResult AnalyzeProject(ProjectItem projectToAnalyze);
        AnalysisResult AnalyzeProjects(List<ProjectItem> projectsToAnalyze);
        AnalysisResult AnalyzeDependency(DependencyItem dependencyToAnalyze);
        AnalysisResult AnalyzeDependencies(List<DependencyItem> dependenciesToAnalyze);
    }
}
