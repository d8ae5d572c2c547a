/*
 * Builds a small dependency graph under a sample project, exports a list of projects to JSON, then
 * imports that JSON back and prints it. The import has two steps: the string is first read into a
 * wrapper, and its DataType string picks the list type the payload is then imported as. Each known
 * list type has its own printer, and a null or unknown type ends with a message.
 */
using System;
using System.Collections.Generic;
using Janus.Core.Exporters;
using Janus.Core.Importers;
using Janus.Core.Interfaces;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using ExportResult = Janus.Core.Models.Results.ExportResult;

namespace Janus { 
    class Program {
        static void Main(string[] args)
        {
            Console.WriteLine("HELLO JANUS!");

            // Five items form a graph: A depends on B and C, B depends on D and C, and C depends
            // on E, so C is reached by two paths. D and E get no license.
            DependencyItem d1 = new DependencyItem() { Id = "A" };
            d1.License = "MIT";
            DependencyItem d2 = new DependencyItem() { Id = "B" };
            d2.License = "Apache2.0";
            DependencyItem d3 = new DependencyItem() { Id = "C" };
            d3.License = "GPL2";
            DependencyItem d4 = new DependencyItem() { Id = "D" };
            DependencyItem d5 = new DependencyItem() { Id = "E" };

            d1.Dependencies.Add(new DependencyEdge() { Parent = d1, Link = d2 });
            d1.Dependencies.Add(new DependencyEdge() { Parent = d1, Link = d3 });
            d3.Dependencies.Add(new DependencyEdge() { Parent = d3, Link = d5 });
            
            d2.Dependencies.Add(new DependencyEdge() { Parent = d2, Link = d4 });
            d2.Dependencies.Add(new DependencyEdge() { Parent = d2, Link = d3 });
            
            
            ProjectItem project = new ProjectItem();
            project.Name = "Dummy project";
            project.Path = "asd";
            project.LanguageVersion = "7";
            project.Language = "C#";
            // The edge to root A sets only Link, leaving Parent unset, unlike the edges between
            // items.
            project.Dependencies.Add(new DependencyEdge() { Link = d1 });
            
            
            IList<ProjectItem> projects = new List<ProjectItem>();

            // Adds the same project object five times, so the list holds five references to one
            // instance.
            for (int i = 0; i < 5; ++i)
            {
                projects.Add(project);
            }
            
            Console.WriteLine("SERIALIZE!");
            
            ExportResult exportResult = JsonExporter.Instance.ExportData(projects, "jsonoutput.json");
           
            Console.WriteLine(exportResult.ExportData);
            
            Console.WriteLine("DESERIALIZE!");
            
            IImporter importer = JsonImporter.Instance;
            // Imports from the exported string held in memory rather than by reading the output
            // file.
            ImportResult<DataSerializationWrapper> wrapperResult = importer.ImportWrapperFromString(exportResult.ExportData);

            // A null DataType stops the program before any type comparison.
            if (wrapperResult.Result.DataType == null)
            {
                Console.WriteLine("NULL DATATYPE LOADED!");
                return;
            }

            // Type.ToString on a constructed generic gives its full name, such as
            // System.Collections.Generic.List`1[Janus.Core.Models.DependencyItem], so DataType
            // must match that exact string.
            if (wrapperResult.Result.DataType == new List<DependencyItem>().GetType().ToString())
            {

                ImportResult<IList<DependencyItem>> importResult = importer.ImportData<IList<DependencyItem>>(wrapperResult.Result);
                foreach (DependencyItem dependency in importResult.Result)
                {
                    Console.WriteLine(dependency.PrintPretty("", true));
                }
            }
            else if (wrapperResult.Result.DataType == new List<ProjectItem>().GetType().ToString())
            {

                ImportResult<IList<ProjectItem>> importResult = importer.ImportData<IList<ProjectItem>>(wrapperResult.Result);
                // Project lists are printed through the text exporter's output rather than item by
                // item with PrintPretty.
                Console.WriteLine(TextExporter.Instance.ExportData(importResult.Result).ExportData);
            }
            else if (wrapperResult.Result.DataType == new List<SolutionItem>().GetType().ToString())
            {

                ImportResult<IList<SolutionItem>> importResult = importer.ImportData<IList<SolutionItem>>(wrapperResult.Result);
                foreach (SolutionItem solution in importResult.Result)
                {
                    Console.WriteLine(solution.PrintPretty("", true));
                }
            }
            else
            {

                Console.WriteLine("UNKNOWN DATATYPE LOADED!");
            }
        }
    }
}
