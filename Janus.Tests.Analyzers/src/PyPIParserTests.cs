/*
 * Runs the PyPI parser program, which resolves packages with a pipgrip found through PATH and
 * reads metadata from the index StandInServer serves. It checks the program's text, JSON and DOT
 * output and its errors. ParseWithPath decides which pipgrip the program finds, and Parse puts the
 * stubs folder first on PATH. The last test calls the parser's version-limit reading in process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Janus.Core.Importers;
using Janus.Core.Models;
using Janus.Parsers.PythonPyPi.Parser;
using Janus.Parsers.PythonPyPi.PyPIAPI;
using Xunit;

namespace Janus.Tests.Analyzers
{
    [Collection("stand-ins")]
    public class PyPIParserTests
    {
        /// <summary>
        /// PATH is replaced, not extended, for the child, so the directories given here alone
        /// decide whether a pipgrip is found, and which one.
        /// </summary>
        private static Cli.Output ParseWithPath(string path, params string[] args) =>
            Cli.Run("Janus.Parsers.PythonPyPi", args.Concat(new[] { "-r", StandInServer.Url + "/simple" }),
                env: new Dictionary<string, string> { ["PATH"] = path });

        /// <summary>
        /// ':' is the Unix PATH separator, so the stubs folder is searched before the inherited
        /// PATH.
        /// </summary>
        private static Cli.Output Parse(params string[] args) =>
            ParseWithPath(StandInServer.Stubs + ":" + Environment.GetEnvironmentVariable("PATH"), args);

        [Fact]
        public void EntriesAreResolvedWithMetadataAndOneSharedItem()
        {
            // Each limit keeps the Python specifier written in its requirement, such as (~=1.2)
            // for jsonkit under webapp. textcore appears under several parents, with a different
            // limit from each.
            Assert.Equal(@"\-Id: webapp, Name: webapp, Version: 1.0, Direct dependencies: 2
  |-Id: httplib, Name: httplib, Version: 2.1, Direct dependencies: 1 (>=2.0, <3)
  | \-Id: textcore, Name: textcore, Version: 1.1, Direct dependencies: 0 (>=1.0)
  \-Id: jsonkit, Name: jsonkit, Version: 1.3.1, Direct dependencies: 1 (~=1.2)
    \-Id: textcore, Name: textcore, Version: 1.1, Direct dependencies: 0 (==1.1)
\-Id: clitool, Name: clitool, Version: 0.5, Direct dependencies: 2
  |-Id: httplib, Name: httplib, Version: 2.1, Direct dependencies: 1 (>1.0)
  | \-Id: textcore, Name: textcore, Version: 1.1, Direct dependencies: 0 (>=1.0)
  \-Id: textcore, Name: textcore, Version: 1.1, Direct dependencies: 0 (<=2.0)

", Parse("--analyzeDependencies", "webapp;1.0", "clitool;0.5", "-t", "Text").Out);

            var wrapper = JsonImporter.Instance.ImportWrapperFromString(Parse("--analyzeDependencies", "webapp;1.0", "clitool;0.5").Out).Result;
            var roots = JsonImporter.Instance.ImportData<List<DependencyItem>>(wrapper).Result;
            var httplib = roots[0].Dependencies[0].Link;
            // After the JSON round trip, httplib is one object shared by both roots, not a copy
            // per parent.
            Assert.Same(httplib, roots[1].Dependencies[0].Link);
            Assert.Equal(new[] { "Web Team" }, httplib.Authors);
            Assert.Equal("MIT", httplib.License);
            Assert.Equal("HTTP client.", httplib.Summary);
            Assert.Equal("http://127.0.0.1:8089/project/httplib/2.1/", httplib.Link);
            Assert.Equal("http://127.0.0.1:8089/packages/source/h/httplib/httplib-2.1.tar.gz", httplib.PackageDownloadLink);
            // textcore, reached from clitool, has no licence in the JSON.
            Assert.Null(roots[1].Dependencies[1].Link.License);
        }

        [Fact]
        public void DepthOneKeepsTheGivenPackagesInEachForm()
        {
            // -d 1 keeps only the given package.
            Assert.Equal("\\-Id: webapp, Name: webapp, Version: 1.0, Direct dependencies: 0\n\n",
                Parse("--analyzeDependencies", "webapp;1.0", "-d", "1", "-t", "Text").Out);

            var dotFile = Cli.TempFile();
            Assert.Equal("", Parse("--analyzeDependencies", "webapp;1.0", "-d", "1", "-t", "DOT", "-o", dotFile).Out);
            // The whole DOT text is one node with no edges: a tooltip with one line per known
            // field, a rectangle shape and no colour attribute.
            Assert.Equal("digraph {\n    \"webapp1.0\" [label=\"webapp\\n1.0\", tooltip=\"Id:         webapp\\nVersion:    1.0\\nLicense:    MIT\\n" +
                "Summary:    Small web framework.\\nLink:       http://127.0.0.1:8089/project/webapp/1.0/\\n\", shape=rectangle];\n}\n",
                File.ReadAllText(dotFile));
        }

        [Fact]
        public void ErrorsAreReported()
        {
            // With an empty folder as PATH no pipgrip can be found, and the run prints nothing.
            var noResolver = ParseWithPath(Directory.CreateTempSubdirectory().FullName, "--analyzeDependencies", "webapp;1.0");
            Assert.Equal("", noResolver.Out);
            Assert.StartsWith("Error: Cant find pipgrip, probably not installed or not in the path!\n", noResolver.Err);

            // One unknown package fails the whole pipgrip run, so webapp is not printed either,
            // and pipgrip's own message is passed on.
            var unknown = Parse("--analyzeDependencies", "nosuch;1.0", "webapp;1.0");
            Assert.Equal("", unknown.Out);
            Assert.Equal("Error: pipgrip ended with non zero exit code!\n" +
                "pipgrip: Package nosuch not found in the index (http://127.0.0.1:8089/pypi/nosuch/json: 404 File not found)\n\n", unknown.Err);

            var resolverOnly = Directory.CreateTempSubdirectory().FullName;
            var resolver = Path.Combine(resolverOnly, "pipgrip");
            // A script named pipgrip that prints one resolved package in the JSON shape the parser
            // reads: name, version and pip_string.
            File.WriteAllText(resolver, "#!/bin/sh\necho '[{\"name\": \"ghost\", \"version\": \"1.0\", \"pip_string\": \"ghost==1.0\"}]'\n");
            // Read and execute rights for the owner are enough for the shell to run the script.
            File.SetUnixFileMode(resolver, UnixFileMode.UserRead | UnixFileMode.UserExecute);
            // With only this folder on PATH the package resolves but has no metadata on the
            // server; it is still printed, together with an error.
            var noMetadata = ParseWithPath(resolverOnly, "--analyzeDependencies", "ghost;1.0", "-t", "Text");
            Assert.Equal("\\-Id: ghost, Name: ghost, Version: 1.0, Direct dependencies: 0\n\n", noMetadata.Out);
            Assert.StartsWith("Error: No metadata for ghost 1.0: ", noMetadata.Err);

            // An entry without ;version is skipped with an error, and the rest proceeds.
            var wrongEntry = Parse("--analyzeDependencies", "webapp", "clitool;0.5", "-d", "1", "-t", "Text");
            Assert.Equal("Error: Wrong dependency info format provided, problem is with the: \"webapp\" (Skipping ...)\n", wrongEntry.Err);
            Assert.StartsWith("\\-Id: clitool,", wrongEntry.Out);

            // With the only entry skipped, there is nothing to print.
            var nothing = Parse("--analyzeDependencies", "webapp");
            Assert.Equal("", nothing.Out);
            Assert.EndsWith("Nothing to print!\nSkipping printings...\n", nothing.Err);
        }

        [Fact]
        public void VersionLimitsAreReadFromTheRequirement()
        {
            string Limits(string pipString)
            {
                var parent = new DependencyItem();
                // The node's pip_string is parsed into limits on the single edge added to parent.
                PyPIParser.AddPyPINodeToDependencyItem(new PyPIDepTreeItem { name = "pkg", pip_string = pipString }, parent, new DependencyItem());
                return string.Join(" ", parent.Dependencies.Single().VersionLimits.Select(l => l.LimitSymbol + l.RequiredVersion));
            }

            // Each limit prints as its symbol name and version, in the order written: ">=1.0,<2"
            // gives GreaterOrEqual1.0, then Lower2. Spaces around operators are ignored, and a
            // bare name gives no limits.
            Assert.Equal("GreaterOrEqual1.0 Lower2", Limits("pkg>=1.0,<2"));
            Assert.Equal("GreaterOrEqual1.0 Lower2", Limits("pkg >= 1.0, <2"));
            Assert.Equal("LowerOrEqual3 Greater1 NotEqual1.5", Limits("pkg<=3,>1,!=1.5"));
            Assert.Equal("Equal1.0", Limits("pkg==1.0"));
            Assert.Equal("Compatible1.2", Limits("pkg~=1.2"));
            Assert.Equal("", Limits("pkg"));
        }
    }
}
