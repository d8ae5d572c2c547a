/*
 * Runs each analyzer program as a separate process against a small JSON dependency file and checks
 * what it prints. SampleFile builds the graph in memory and writes it with JsonExporter. Cli.Run
 * then starts the program with that file as -f or as standard input, and Cli.Annotations reads
 * printed JSON back into one line per reachable item. The tests cover counting, licence matching,
 * cycle and version-conflict annotation, the importer's format-version check and the error
 * messages for bad input. Every expected list follows the breadth-first order of Cli.Annotations,
 * so reordering the sample's links changes it.
 */
using System.Collections.Generic;
using System.IO;
using Janus.Core.Exporters;
using Janus.Core.Models;
using Xunit;

namespace Janus.Tests.Analyzers
{
    public class AnalyzerTests
    {
        /// <summary>
        /// Prefix that KeyValue prints before each annotation in text output; the tests append the
        /// matched condition and the report text to it.
        /// </summary>
        private const string KeyValueInfo = "|---:Analyzer: KeyValueAnalyzer, AnalyzerVersion: 1.0.0.0, InformationLevel: Info, Condition: ";

        /// <summary>
        /// A 1 (MIT) -> B 1 (MIT) -> C 1 (no licence), A -> D 1.0.0; E 1 (no licence) -> D 2.0.0 and
        /// a second D 1.0.0 item; with cycle, C -> B too. Roots are A and E unless given.
        /// </summary>
        private static string SampleFile(bool cycle = false, string secondRoot = "E")
        {
            DependencyItem Item(string id, string version, string license = null) =>
                new DependencyItem { Id = id, Version = version, License = license };
            void Link(DependencyItem parent, DependencyItem child) =>
                parent.Dependencies.Add(new DependencyEdge { Parent = parent, Link = child });

            var a = Item("A", "1", "MIT");
            var b = Item("B", "1", "MIT");
            var c = Item("C", "1");
            var e = Item("E", "1");
            Link(a, b);
            Link(b, c);
            Link(a, Item("D", "1.0.0", "Apache-2.0"));
            Link(e, Item("D", "2.0.0", "Apache-2.0"));
            // This is a second D 1.0.0 object, not the one linked under A, so the analyzers see
            // seven items rather than the six distinct Id and Version pairs.
            Link(e, Item("D", "1.0.0", "Apache-2.0"));
            // The back edge closes the cycle B -> C -> B; A, D and E stay outside it.
            if (cycle)
                Link(c, b);
            var path = Cli.TempFile();
            // With secondRoot "C" the roots are A and C, so C is reached both as a root and
            // through B, and E with its items is not written at all.
            JsonExporter.Instance.ExportData(new List<DependencyItem> { a, secondRoot == "C" ? c : e }, path);
            return path;
        }

        [Fact]
        public void CounterCountsUniqueAndAnnotatedPackages()
        {
            var file = SampleFile();
            // Seven is one per item: A, B, C, E, the D 2.0.0 item and both D 1.0.0 items. The
            // console output ends with a newline; the file written with -o below does not.
            Assert.Equal("UniquePackagesCount:           7\nAnnotatedUniquePackagesCount:  0\n",
                Cli.Run("Janus.Analyzers.Counter", "-f", file).Out);

            var annotated = Cli.TempFile();
            Cli.Run("Janus.Analyzers.VersionConflict", "-f", file, "-o", annotated);
            var countFile = Cli.TempFile();
            // No -f is given, so Counter reads the annotated JSON from standard input; the three
            // annotated items are the D items that VersionConflict marked.
            Cli.Run("Janus.Analyzers.Counter", new[] { "-o", countFile }, File.ReadAllText(annotated));
            Assert.Equal("UniquePackagesCount:           7\nAnnotatedUniquePackagesCount:  3", File.ReadAllText(countFile));

            // Counter refuses DOT output: it prints nothing to standard output and names the type
            // on standard error.
            var refused = Cli.Run("Janus.Analyzers.Counter", "-f", file, "-t", "DOT");
            Assert.Equal("", refused.Out);
            Assert.Contains("Unsupported option to print, \"DOT\" not available!", refused.Err);
        }

        [Fact]
        public void KeyValueAnnotatesMatchingLicences()
        {
            // Each pattern is Key=Value, and "License=null" matches items that have no licence.
            // Items whose licence matches no pattern, here the Apache-2.0 D items, get no
            // annotation line.
            var run = Cli.Run("Janus.Analyzers.KeyValue", "-f", SampleFile(), "-t", "Text", "-s", "License=MIT", "License=null");

            // Roots and last children are drawn with \- and other children with |-, and each
            // annotation sits one level deeper under its item. The two trailing empty strings mean
            // the output ends with an empty line.
            Assert.Equal(new[]
            {
                @"\-Id: A, Name: , Version: 1, Direct dependencies: 2",
                "  " + KeyValueInfo + "License=MIT, Report: Match found!",
                @"  |-Id: B, Name: , Version: 1, Direct dependencies: 1",
                "  | " + KeyValueInfo + "License=MIT, Report: Match found!",
                @"  | \-Id: C, Name: , Version: 1, Direct dependencies: 0",
                "  |   " + KeyValueInfo + "License=null, Report: Match found!",
                @"  \-Id: D, Name: , Version: 1.0.0, Direct dependencies: 0",
                @"\-Id: E, Name: , Version: 1, Direct dependencies: 2",
                "  " + KeyValueInfo + "License=null, Report: Match found!",
                @"  |-Id: D, Name: , Version: 2.0.0, Direct dependencies: 0",
                @"  \-Id: D, Name: , Version: 1.0.0, Direct dependencies: 0",
                "",
                "",
            }, run.Out.Split('\n'));
        }

        [Fact]
        public void CircularDependencyAnnotatesEachPackageOfTheCycle()
        {
            var run = Cli.Run("Janus.Analyzers.CircularDependency", "-f", SampleFile(cycle: true));

            // The cycle shows up only in annotations; nothing is written to standard error.
            Assert.Equal("", run.Err);
            // Breadth-first from roots A and E: both roots, then A's children B and D 1.0.0, then
            // E's two D items, then C through B. B and C carry the same cycle text, and items
            // outside the cycle get an empty one.
            Assert.Equal(new[]
            {
                "A 1: ", "E 1: ", "B 1: Cycle found (B 1)->(C 1)->", "D 1.0.0: ", "D 2.0.0: ", "D 1.0.0: ",
                "C 1: Cycle found (B 1)->(C 1)->",
            }, Cli.Annotations(run.Out));
        }

        [Fact]
        public void VersionConflictWarnsOnlyWhereVersionsDiffer()
        {
            var run = Cli.Run("Janus.Analyzers.VersionConflict", "-f", SampleFile());

            // All three D items get the same warning, listing both versions found for Id D; items
            // whose Id has a single version get an empty annotation.
            Assert.Equal(new[]
            {
                "A 1: ", "E 1: ", "B 1: ", "D 1.0.0: Conflict with 1.0.0, 2.0.0", "D 2.0.0: Conflict with 1.0.0, 2.0.0",
                "D 1.0.0: Conflict with 1.0.0, 2.0.0", "C 1: ",
            }, Cli.Annotations(run.Out));
        }

        [Fact]
        public void DemoProgramWritesAndReadsBackItsProject()
        {
            // A fresh directory serves as the working directory, because the demo writes
            // jsonoutput.json where it runs; 5 is the number of items reachable in that file.
            var dir = Directory.CreateTempSubdirectory().FullName;
            var run = Cli.Run("Janus", new string[0], workDir: dir);

            Assert.Contains("DESERIALIZE!\n\\-Dummy project (1 direct dependecies)\n  \\-Id: A, Name: , Version: , Direct dependencies: 2\n", run.Out);
            Assert.Equal(5, Cli.Annotations(File.ReadAllText(Path.Combine(dir, "jsonoutput.json"))).Count);
        }

        [Fact]
        public void ImporterChecksTheFormatVersionUnlessForced()
        {
            var data = File.ReadAllText(SampleFile());
            string WithVersion(string version) => Cli.TempFile(data.Replace("\"0.1.0.0\"", $"\"{version}\""));

            Assert.StartsWith("UniquePackagesCount:           7", Cli.Run("Janus.Analyzers.Counter", "-f", WithVersion("0.0.3.0")).Out);
            var newerMajor = Cli.Run("Janus.Analyzers.Counter", "-f", WithVersion("1.0.0.0"));
            Assert.Equal("", newerMajor.Out);
            Assert.Contains("Imported file has higher Major version", newerMajor.Err);
            Assert.Contains("Imported file has higher Minor version", Cli.Run("Janus.Analyzers.Counter", "-f", WithVersion("0.2.0.0")).Err);
            Assert.StartsWith("UniquePackagesCount:           7", Cli.Run("Janus.Analyzers.Counter", "-f", WithVersion("1.0.0.0"), "--forceImport").Out);
        }

        [Fact]
        public void UnknownOrMissingDataTypeIsReported()
        {
            var data = File.ReadAllText(SampleFile());
            // One copy names a type the importer does not know. The other renames the DataType
            // key, so the wrapper has no data type and the null message appears.
            var unknown = Cli.TempFile(data.Replace("System.Collections.Generic.List`1[Janus.Core.Models.DependencyItem]", "System.String"));
            var missing = Cli.TempFile(data.Replace("\"DataType\"", "\"Other\""));

            Assert.Contains("ERROR: Datatype in the wrapper is unknown, cannot deserialize!", Cli.Run("Janus.Analyzers.VersionConflict", "-f", unknown).Err);
            Assert.Contains("ERROR: Datatype in the wrapper is null, cannot deserialize!", Cli.Run("Janus.Analyzers.CircularDependency", "-f", missing).Err);
        }

        [Fact]
        public void CycleReachedFromTwoStartItemsIsAnnotatedOnce()
        {
            // The cycle is met from root C and again through A -> B, yet each cycle item still
            // holds one annotation.
            var run = Cli.Run("Janus.Analyzers.CircularDependency", "-f", SampleFile(cycle: true, secondRoot: "C"));

            Assert.Equal(new[] { "A 1: ", "C 1: Cycle found (C 1)->(B 1)->", "B 1: Cycle found (C 1)->(B 1)->", "D 1.0.0: " },
                Cli.Annotations(run.Out));
        }

        [Fact]
        public void CyclesSharingPackagesAreEachAnnotated()
        {
            var a = new DependencyItem { Id = "A", Version = "1" };
            var b = new DependencyItem { Id = "B", Version = "1" };
            var c = new DependencyItem { Id = "C", Version = "1" };
            // Edges A->B, B->C, C->A and A->C form two cycles, A B C and A C. A and C belong to
            // both and get both texts, joined by " | " in Cli.Annotations, while B gets only the
            // first.
            foreach (var (parent, child) in new[] { (a, b), (b, c), (c, a), (a, c) })
                parent.Dependencies.Add(new DependencyEdge { Parent = parent, Link = child });
            var file = Cli.TempFile();
            JsonExporter.Instance.ExportData(new List<DependencyItem> { a }, file);

            const string abc = "Cycle found (A 1)->(B 1)->(C 1)->", ac = "Cycle found (A 1)->(C 1)->";
            Assert.Equal(new[] { $"A 1: {abc} | {ac}", $"B 1: {abc}", $"C 1: {abc} | {ac}" },
                Cli.Annotations(Cli.Run("Janus.Analyzers.CircularDependency", "-f", file).Out));
        }

        [Fact]
        public void MalformedPatternIsRefusedBeforeInputIsRead()
        {
            // The pattern lacks '=' and the file does not exist. The error text is exactly the
            // pattern error, so the pattern is checked before the file is opened.
            var run = Cli.Run("Janus.Analyzers.KeyValue", "-s", "License", "-f", "missing.json");

            Assert.Equal("ERROR: Search pattern in wrong format! Cannot parse: License\n", run.Err);
        }

        [Fact]
        public void MissingDataFileIsReported()
        {
            // Each of the four analyzers must give the identical missing-file message and print
            // nothing to standard output.
            foreach (var analyzer in new[] { "CircularDependency", "Counter", "KeyValue", "VersionConflict" })
            {
                var run = Cli.Run("Janus.Analyzers." + analyzer, "-f", "missing.json");
                Assert.Equal("ERROR: File does not exist! (Path: missing.json)\n", run.Err);
                Assert.Equal("", run.Out);
            }
        }
    }
}
