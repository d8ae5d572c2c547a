/*
 * Reads .sln and .csproj files into SolutionItem and ProjectItem trees, with one edge per
 * PackageReference whose metadata NugetWrapper fills. ParseSolution creates an item for each real
 * project and then runs ParseProject on each one. Program.options must be set before parsing
 * starts, because its repository URL is read for every lookup, and each lookup blocks until the
 * feed answers.
 */
using Janus.Core.Models;
using Janus.Parsers.DotnetCoreNuget.NugetAPI;
using Microsoft.Build.Construction;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Janus.Parsers.DotnetCoreNuget.Parser {
    class DotnetCoreParser {

        private DotnetCoreParser() {
        }

        public static SolutionItem ParseSolution(string solutionPath) {
            // The parser is given the full path, while the SolutionItem keeps the path as it was
            // passed in.
            var solutionFile = SolutionFile.Parse(Path.GetFullPath(solutionPath));
            var solution = new SolutionItem(solutionPath) {
                Language = "C#",
            };
            foreach (var project in solutionFile.ProjectsInOrder) {
                // Solution folders are only grouping entries in the .sln and have no project file
                // to read.
                if (project.ProjectType == SolutionProjectType.SolutionFolder) {
                    continue;
                }
                var subProject = new ProjectItem(project.AbsolutePath);
                solution.Projects.Add(new ProjectEdge() { Link = subProject});
            }
            foreach (var projectEdge in solution.Projects) {
                if (projectEdge.Link != null) {
                    ParseProject(projectEdge.Link);
                }
            }

            return solution;
        }

        public static ProjectItem ParseProject(string csprojPath) {
            return ParseProject(new ProjectItem(csprojPath));
        }

        public static ProjectItem ParseProject(ProjectItem project) {
            var xDoc = XElement.Load(project.Path);
            var targetFrameworks = xDoc.Descendants("PropertyGroup").Descendants("TargetFramework");
            var packageReferences = xDoc.Descendants("ItemGroup").Descendants("PackageReference");
            project.Language = "C#";
            // Only the first TargetFramework element is read; a project that lists
            // TargetFrameworks instead gets no LanguageVersion set here, and the crawler then
            // takes any framework's dependency group.
            if (targetFrameworks != null && targetFrameworks.FirstOrDefault() != null) {
                project.LanguageVersion = targetFrameworks.First().Value;
            }
            //parse documentElement
            foreach (XElement packageRef in packageReferences) {
                var includeName = packageRef.Attribute("Include");
                var includeVersion = packageRef.Attribute("Version");
                // References without an Include or a Version attribute are skipped, for example a
                // version written as a child element.
                if (includeName != null && includeVersion != null) {
                    // .Result blocks on the feed lookup, so the references are fetched one after
                    // another.
                    var dependency = NugetWrapper.Instance.FillMetadataAsync(includeName.Value, includeVersion.Value, Program.options.RepositoryURL).Result;
                    // A directly referenced version is recorded as an exact requirement.
                    var versionLimit = new VersionLimit() { RequiredVersion = includeVersion.Value, LimitSymbol = VersionLimit.OperatorType.Equal };
                    var dependencyEdge = new DependencyEdge() { Link = dependency };
                    dependencyEdge.VersionLimits.Add(versionLimit);
                    project.Dependencies.Add(dependencyEdge);
                }
            }

            return project;
        }
    }
}
