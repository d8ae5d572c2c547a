/*
 * Starts the built Janus programs through dotnet as child processes and captures their standard
 * output and error. It also makes temporary files and turns printed JSON back into one line per
 * reachable item with its annotation texts. Run is how the other test classes start programs and
 * read their results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Janus.Core.Importers;
using Janus.Core.Models;

namespace Janus.Tests.Analyzers
{
    /// <summary>
    /// Runs one of the built programs (copied beside the tests) as a user would, and reads what it
    /// prints.
    /// </summary>
    public static class Cli
    {
        /// <summary>
        /// Out and Err each hold the whole text one run wrote to that stream.
        /// </summary>
        public record Output(string Out, string Err);

        public static Output Run(string program, IEnumerable<string> args, string stdin = null,
            string workDir = null, IDictionary<string, string> env = null)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workDir ?? Path.GetTempPath(),
            };
            // The program name selects a dll copied beside the test assembly; for example,
            // "Janus.Analyzers.Counter" runs Janus.Analyzers.Counter.dll.
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            // Entries here override the inherited environment for this child only; the parser
            // tests use this for PATH and the NuGet cache folder.
            foreach (var pair in env ?? new Dictionary<string, string>())
                start.Environment[pair.Key] = pair.Value;

            using var process = Process.Start(start);
            // Standard error is drained in the background first, so a child that fills the error
            // pipe cannot block while this method waits on standard output.
            var err = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(stdin ?? "");
            // Closing input marks the end of data. Counter without -f reads it to the end, and
            // with no stdin given a program sees an empty stream instead of waiting.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return new Output(output, err.Result);
        }

        /// <summary>
        /// The cast binds the call to the IEnumerable overload; passing the string[] directly would
        /// pick this params overload again and recurse.
        /// </summary>
        public static Output Run(string program, params string[] args) => Run(program, (IEnumerable<string>)args);

        /// <summary>
        /// Reads a printed JSON data file back and lists each reachable package, breadth first, as
        /// "Id Version: annotation texts".
        /// </summary>
        public static List<string> Annotations(string json)
        {
            // Blocks on the async importer. Only lists of DependencyItem or ProjectItem are
            // handled: for projects the roots are their direct dependencies, and any other data
            // type leaves the roots empty, giving an empty list.
            var wrapper = JsonImporter.Instance.ImportWrapperFromString(json).Result;
            var roots = new List<DependencyItem>();
            if (wrapper.DataType.Contains("DependencyItem"))
                roots = JsonImporter.Instance.ImportData<List<DependencyItem>>(wrapper).Result;
            else if (wrapper.DataType.Contains("ProjectItem"))
                roots = JsonImporter.Instance.ImportData<List<ProjectItem>>(wrapper).Result
                    .SelectMany(p => p.Dependencies.Select(e => e.Link)).ToList();
            // Skipping items already seen stops cycles such as C -> B in the cycle sample from
            // looping forever.
            var seen = new HashSet<DependencyItem>();
            var lines = new List<string>();
            var queue = new Queue<DependencyItem>(roots);
            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                if (!seen.Add(item))
                    continue;
                lines.Add($"{item.Id} {item.Version}: " + string.Join(" | ", item.AnnotationInfo.Select(a => a.Text)));
                foreach (var edge in item.Dependencies)
                    queue.Enqueue(edge.Link);
            }
            return lines;
        }

        public static string TempFile(string content = null)
        {
            // GetTempFileName creates an empty file, so with no content the path is ready to use
            // as an -o target.
            var path = Path.GetTempFileName();
            if (content != null)
                File.WriteAllText(path, content);
            return path;
        }
    }
}
