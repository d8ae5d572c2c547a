/*
 * Runs the NuGet parser program against a feed that StandInServer serves locally and against
 * sample projects under stubs/nuget/samples, checking the text tree, JSON data, DOT output and
 * error messages. Parse adds the feed option, runs in the samples folder and gives each run its
 * own HTTP cache. Indent nests the shared App tree under a project or solution line. Expected
 * trees print a package again under every parent that references it, each with the version limit
 * of that edge in parentheses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Janus.Core.Importers;
using Janus.Core.Models;
using Xunit;

namespace Janus.Tests.Analyzers
{
    /// <summary>
    /// Shares one StandInServer fixture with the PyPI tests; xUnit runs the classes of one
    /// collection one after another, not in parallel.
    /// </summary>
    [Collection("stand-ins")]
    public class NugetParserTests
    {
        private const string Feed = StandInServer.Url + "/nuget/v3/index.json";

        /// <summary>
        /// Expected tree of App/App.csproj without its project line. The parenthesised text is the
        /// version limit of the edge leading to each package, and a package reached through two
        /// parents appears under both with its subtree.
        /// </summary>
        private const string AppTree =
            @"|-Id: Acme.App.Toolkit, Name: Acme.App.Toolkit, Version: 1.0.0, Direct dependencies: 2 (==1.0.0)
| |-Id: Acme.Http, Name: Acme.Http, Version: 2.0.0, Direct dependencies: 1 (>=2.0.0)
| | \-Id: Acme.Text, Name: Acme.Text, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0)
| |   \-Id: Acme.Primitives, Name: Acme.Primitives, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <=2.0.0)
| \-Id: Acme.Json, Name: Acme.Json, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0, <2.0.0)
|   \-Id: Acme.Text, Name: Acme.Text, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0)
|     \-Id: Acme.Primitives, Name: Acme.Primitives, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <=2.0.0)
\-Id: Acme.Json, Name: Acme.Json, Version: 1.0.0, Direct dependencies: 1 (==1.0.0)
  \-Id: Acme.Text, Name: Acme.Text, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0)
    \-Id: Acme.Primitives, Name: Acme.Primitives, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <=2.0.0)
";

        /// <summary>
        /// NUGET_HTTP_CACHE_PATH points NuGet at a new empty cache folder, so responses cached by
        /// an earlier run cannot replace what the server serves now.
        /// </summary>
        private static Cli.Output Parse(params string[] args) =>
            Cli.Run("Janus.Parsers.DotnetCoreNuget", args.Concat(new[] { "-r", Feed }),
                workDir: Path.Combine(StandInServer.Stubs, "nuget", "samples"),
                env: new Dictionary<string, string> { ["NUGET_HTTP_CACHE_PATH"] = Directory.CreateTempSubdirectory().FullName });

        /// <summary>
        /// Drops trailing newlines, prefixes every line and ends with exactly one newline:
        /// Indent("x\ny\n", "  ") gives "  x\n  y\n".
        /// </summary>
        private static string Indent(string text, string prefix) =>
            string.Join("\n", text.TrimEnd('\n').Split('\n').Select(line => prefix + line)) + "\n";

        [Fact]
        public void ProjectIsParsedWithMetadataAndSubDependencies()
        {
            // Text output is the project line, the tree one level deeper, and a final empty line.
            Assert.Equal("\\-App (2 direct dependecies)\n" + Indent(AppTree, "  ") + "\n", Parse("-f", "App/App.csproj", "-t", "Text").Out);

            var wrapper = JsonImporter.Instance.ImportWrapperFromString(Parse("-f", "App/App.csproj").Out).Result;
            var project = JsonImporter.Instance.ImportData<List<ProjectItem>>(wrapper).Result.Single();
            // The JSON keeps the metadata read from the feed: framework, authors, licence,
            // summary, description and package link.
            Assert.Equal("net8.0", project.LanguageVersion);
            var toolkit = project.Dependencies[0].Link;
            Assert.Equal(new[] { "Acme Tools" }, toolkit.Authors);
            Assert.Equal("MIT", toolkit.License);
            Assert.Equal("Toolkit for small apps.", toolkit.Summary);
            Assert.Equal("Toolkit for small apps. Made for the Janus feed stand-in.", toolkit.Description);
            Assert.Equal("https://localhost:8089/nuget/packages/Acme.App.Toolkit/1.0.0", toolkit.Link);
            Assert.Equal("Apache-2.0", project.Dependencies[1].Link.License);
        }

        [Fact]
        public void SolutionIsParsedWithEachProject()
        {
            // App is not the last project, so its tree gets the prefix "  | "; Lib comes last,
            // with its single reference pinned by ==1.0.0.
            Assert.Equal("\\-Solution-Demo (2 projects)\n  |-App (2 direct dependecies)\n" + Indent(AppTree, "  | ") +
                "  \\-Lib (1 direct dependecies)\n    \\-Id: Acme.Http, Name: Acme.Http, Version: 1.0.0, Direct dependencies: 0 (==1.0.0)\n\n",
                Parse("-f", "Demo.sln", "-t", "Text").Out);
        }

        [Fact]
        public void GivenDependenciesKeepTheDiamondEdge()
        {
            // Packages given with --analyzeDependencies as Id;Version become roots with no limit
            // in parentheses. Both roots lead to the same text package, and each prints it with
            // its subtree.
            Assert.Equal(
                @"\-Id: Acme.Http, Name: Acme.Http, Version: 2.0.0, Direct dependencies: 1
  \-Id: Acme.Text, Name: Acme.Text, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0)
    \-Id: Acme.Primitives, Name: Acme.Primitives, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <=2.0.0)
\-Id: Acme.Json, Name: Acme.Json, Version: 1.0.0, Direct dependencies: 1
  \-Id: Acme.Text, Name: Acme.Text, Version: 1.0.0, Direct dependencies: 1 (>=1.0.0)
    \-Id: Acme.Primitives, Name: Acme.Primitives, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <=2.0.0)

",
                Parse("--analyzeDependencies", "Acme.Http;2.0.0", "Acme.Json;1.0.0", "--frameworkVersion", "net8.0", "-t", "Text").Out);
        }

        [Fact]
        public void DepthOneKeepsDirectReferencesInEachForm()
        {
            // -d 1 keeps the project and its direct references, and each reference shows 0 direct
            // dependencies.
            Assert.Equal(@"\-App (2 direct dependecies)
  |-Id: Acme.App.Toolkit, Name: Acme.App.Toolkit, Version: 1.0.0, Direct dependencies: 0 (==1.0.0)
  \-Id: Acme.Json, Name: Acme.Json, Version: 1.0.0, Direct dependencies: 0 (==1.0.0)

", Parse("-f", "App/App.csproj", "-d", "1", "-t", "Text").Out);

            var dotFile = Cli.TempFile();
            // With -o the DOT text goes to the file and nothing to standard output; no package
            // beyond the first level appears.
            Assert.Equal("", Parse("-f", "App/App.csproj", "-d", "1", "-t", "DOT", "-o", dotFile).Out);
            var dot = File.ReadAllText(dotFile);
            Assert.Contains("\"App\" -> \"Acme.App.Toolkit1.0.0\" [label=\"==1.0.0\"];", dot);
            Assert.Contains("\"App\" -> \"Acme.Json1.0.0\" [label=\"==1.0.0\"];", dot);
            Assert.DoesNotContain("Acme.Text", dot);
        }

        [Fact]
        public void DepthLimitsEveryBranchAtTheSameLevel()
        {
            // For a given package, -d 2 keeps it and its children, and every child is cut at that
            // level, showing 0 dependencies even though each has one in the full tree.
            Assert.Equal(@"\-Id: Acme.App.Toolkit, Name: Acme.App.Toolkit, Version: 1.0.0, Direct dependencies: 2
  |-Id: Acme.Http, Name: Acme.Http, Version: 2.0.0, Direct dependencies: 0 (>=2.0.0)
  \-Id: Acme.Json, Name: Acme.Json, Version: 1.0.0, Direct dependencies: 0 (>=1.0.0, <2.0.0)

", Parse("--analyzeDependencies", "Acme.App.Toolkit;1.0.0", "--frameworkVersion", "net8.0", "-d", "2", "-t", "Text").Out);
        }

        [Fact]
        public void MultiTargetProjectAndRangeWithoutLowerBoundAreCrawled()
        {
            // Only the start of the output is checked, up to the first transitive package.
            Assert.StartsWith("\\-Multi (1 direct dependecies)\n" +
                "  \\-Id: Acme.App.Toolkit, Name: Acme.App.Toolkit, Version: 1.0.0, Direct dependencies: 2 (==1.0.0)\n" +
                "    |-Id: Acme.Http, Name: Acme.Http, Version: 2.0.0, Direct dependencies: 1 (>=2.0.0)\n",
                Parse("-f", "Multi/Multi.csproj", "-t", "Text").Out);
            // The range "<=2.0.0" has no lower bound yet still resolves, here to version 1.0.0.
            Assert.Equal("\\-Id: Acme.Legacy, Name: Acme.Legacy, Version: 1.0.0, Direct dependencies: 1\n" +
                "  \\-Id: Acme.Http, Name: Acme.Http, Version: 1.0.0, Direct dependencies: 0 (<=2.0.0)\n\n",
                Parse("--analyzeDependencies", "Acme.Legacy;1.0.0", "--frameworkVersion", "net8.0", "-t", "Text").Out);
        }

        [Fact]
        public void ParserChecksItsInput()
        {
            // A missing project is skipped, and the printing step then reports that nothing is
            // left to print.
            Assert.Equal("File nope.csproj does not exist!\nSkipping...\nNothing to print!\nSkipping printings...\n", Parse("-f", "nope.csproj").Err);
            // GetTempFileName gives a .tmp path, an extension the parser does not accept.
            var unknown = Cli.TempFile("x");
            Assert.StartsWith($"File {unknown} has unknown extension!\n", Parse("-f", unknown).Err);
            // A solution and a project in one run cannot be written out together, so nothing
            // reaches standard output.
            var mixed = Parse("-f", "Demo.sln", "App/App.csproj", "-d", "1");
            Assert.Equal("", mixed.Out);
            Assert.StartsWith("Mixed input detected, unable to serialize!\n", mixed.Err);
            // An entry without ;Version is reported and skipped, and the remaining entry is still
            // parsed.
            var wrongEntry = Parse("--analyzeDependencies", "Acme.Http", "Acme.Json;1.0.0", "--frameworkVersion", "net8.0", "-t", "Text");
            Assert.StartsWith("Error: Wrong dependency info format provided, problem is with the: \"Acme.Http\" (Skipping ...)\n", wrongEntry.Err);
            Assert.StartsWith("\\-Id: Acme.Json,", wrongEntry.Out);
            // This package prints as a single item with 0 direct dependencies.
            Assert.Equal("\\-Id: Acme.Nope, Name: Acme.Nope, Version: 1.0.0, Direct dependencies: 0\n\n",
                Parse("--analyzeDependencies", "Acme.Nope;1.0.0", "--frameworkVersion", "net8.0", "-t", "Text").Out);
            // --analyzeDependencies needs --frameworkVersion; without it nothing is printed.
            var noFramework = Parse("--analyzeDependencies", "Acme.Json;1.0.0");
            Assert.Equal("", noFramework.Out);
            Assert.StartsWith("Input dependencies specified, but framework this option requires framework version to be also specified!\n", noFramework.Err);
        }
    }
}
