/*
 * Calls DataWorker.Print in process with DOT output for one project that depends on one package,
 * which carries an error annotation and an exact version limit. The written text is then checked:
 * the project is drawn as a folder, and the package node's id joins Id and Version. Its tooltip
 * holds the escaped report text, the error marks it red, and the edge is labelled with the version
 * limit.
 */
using System.Collections.Generic;
using System.IO;
using Janus.Core.Enums;
using Janus.Core.Models;
using Janus.Core.Utils;
using Xunit;

namespace Janus.Tests.Analyzers
{
    public class DotExportTests
    {
        [Fact]
        public void ProjectGraphIsPrintedAsDot()
        {
            var dependency = new DependencyItem { Id = "Lib", Version = "1.0.0" };
            dependency.AnnotationInfo.Add(new AnnotationInfoItem { InformationType = AnnotationInfoItem.InformationLevel.Err, Text = "bad \"one\"" });
            var project = new ProjectItem { Name = "App" };
            project.Dependencies.Add(new DependencyEdge { Link = dependency, VersionLimits = { new VersionLimit { LimitSymbol = VersionLimit.OperatorType.Equal, RequiredVersion = "1.0.0" } } });
            var outFile = Path.GetTempFileName();

            Assert.True(DataWorker.Print(new List<ProjectItem> { project }, new CLIOptionsCoreBase { OutputType = EOutputType.DOT, OutputFile = outFile }));

            var dot = File.ReadAllText(outFile);
            Assert.StartsWith("digraph {", dot);
            Assert.Contains("\"App\" [label=\"App\", shape=folder];", dot);
            Assert.Contains("\"Lib1.0.0\" [label=\"Lib\\n1.0.0\", tooltip=\"Id:         Lib\\n", dot);
            Assert.Contains("Report: bad \\\"one\\\"\\n\", shape=rectangle, color=\"#FF0000\"];", dot);
            Assert.Contains("\"App\" -> \"Lib1.0.0\" [label=\"==1.0.0\"];", dot);
        }
    }
}
