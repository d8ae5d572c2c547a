using System;
using System.IO;
using System.Xml;
using Janus.Core.Models;
using Janus.Core.Utils;

namespace Janus.Parsers.DotnetCoreNuget.Parser {
  /// <summary>
  /// Core class containing project/solution input parsing logic.
  /// Currently using only System.Xml parsing (not LINQ).
  /// </summary>
  internal class DotnetCoreParser {

    /// <summary>
    /// Parsing of a solution file with list of projects to be constructed.
    /// </summary>
    /// <param name="solutionPath"></param>
    /// <returns></returns>
    public static SolutionItem ParseSolution(string solutionPath) {
      // On any malformed line or unreadable project the projects parsed so far are returned, so a
      // partial solution is not marked as a failure.
      SolutionItem solution = new SolutionItem();

      string[] solutionLines = File.ReadAllLines(solutionPath);
      string containerPath = Path.GetDirectoryName(solutionPath);
      foreach(string line in solutionLines) { 

        // Solution arguments start with "Project(\"" identifier; solution folders, which have the
        // same marker under their own type GUID, hold no project file.
        if (!line.StartsWith("Project(\"", StringComparison.Ordinal) ||
            line.StartsWith("Project(\"{2150E333-8FDC-42A3-9474-1A3956D46DE8}\")", StringComparison.OrdinalIgnoreCase)) {
          continue;
        }

        // Parse solution line arguments
        var args = line.Split(',');
        // A project line is expected to hold exactly three comma-separated fields: name, relative
        // path and project GUID.
        if(args.Length != 3) {
          Console.WriteLine("Invalind solution file format.");
          return solution;
        }

        // Parse project path
        var solutionArgs = args[1].Split('"');
        // The path is the first quoted value of the second field, so splitting on quotes puts it
        // at index 1.
        if(solutionArgs.Length < 2) {
          Console.WriteLine("Unable to read path in solution file.");
          return solution;
        }

        // parse build path
        string csprojPath = Path.Combine(
          containerPath,
          solutionArgs[1]
        );

        // Parse project file
        var project = ParseProject(csprojPath);
        // Only the null check is made here; a missing or unreadable file throws from File.OpenRead
        // instead.
        if(project == null) {
          Console.WriteLine($"Error occured while parsing {csprojPath}. Stopping.");
          return solution;
        }
        
        // Add list of all found projects in sln
        solution.Projects.Add(new ProjectEdge {
          Target = project
        });
      }

      return solution;
    }

    /// <summary>
    /// Parse csproj file, contains all valid references and resulting DLL which will be 
    /// searched and analyzed by Janus scanner.
    /// Example of some basic project file:
    /// <?xml version="1.0" encoding="utf-8"?>
    /// <Project Sdk="Microsoft.NET.Sdk">
    ///   <PropertyGroup>
    ///     <OutputType>Exe</OutputType>
    ///     <TargetFramework>net5.0</TargetFramework>
    ///     <AssemblyName>Janus.Parser.DotnetCoreNuget</AssemblyName>
    ///   </PropertyGroup>
    ///   <ItemGroup>
    ///     <PackageReference Include="CommandLineParser" Version="2.8.0" />
    ///     <PackageReference Include="NuGet.Common" Version="5.8.0" />
    ///     <PackageReference Include="NuGet.Configuration" Version="5.8.0" />
    ///     <PackageReference Include="NuGet.Frameworks" Version="5.8.0" />
    ///     <PackageReference Include="NuGet.PackageManagement" Version="5.8.0" />
    ///     <PackageReference Include="NuGet.Packaging" Version="5.8.0" />
    ///     <PackageReference Include="NuGet.Protocol" Version="5.8.0" />  ----> REF [,id=NuGet.Protocol, version=5.8.0]
    ///     <PackageReference Include="NuGet.Versioning" Version="5.8.0" />
    ///   </ItemGroup>
    ///   </Project>
    /// </summary>
    /// <param name="csprojPath"></param>
    /// <returns></returns>
    public static ProjectItem ParseProject(string csprojPath) {

      ProjectItem projectItem = new ProjectItem {
        ProjectPath = csprojPath,
        ProjectName = Path.GetFileNameWithoutExtension(csprojPath)
      };

      return ParseProject(projectItem);
    }

    /// <summary>
    /// Parse target framework and package references of an already constructed project.
    /// </summary>
    /// <param name="project"></param>
    /// <returns></returns>
    public static ProjectItem ParseProject(ProjectItem project) {

      // The XPath queries below carry no namespace prefix, so only SDK-style project files without
      // a default XML namespace yield results.
      using (var fstream = File.OpenRead(project.ProjectPath)) {

        var xmlDocument = ProjectUtils.ParseXMLStream(fstream);

        // Parse project's target framework version
        var tfmNode = xmlDocument.SelectSingleNode("/Project/PropertyGroup/TargetFramework");
        // Null when the project has no single TargetFramework element, for example when only
        // TargetFrameworks is set; crawling then gets a null framework.
        project.ProjectFramework = tfmNode?.InnerText;

        // Continue to parse dependencies
        var references = xmlDocument.SelectNodes("/Project/ItemGroup/PackageReference");
        foreach (XmlNode reference in references) {
          string id = reference.Attributes?["Include"]?.Value;
          string version = reference.Attributes?["Version"]?.Value;
          // References without a literal Version attribute, such as versions set by central
          // package management or a child element, are skipped.
          if (id == null || version == null) {
            continue;
          }

          project.Dependencies.Add(new DependencyEdge {
            Target = new DependencyItem {
              Id = id,
              Version = version,
              DevelopmentDependency = false
            }
          });
        }
      }

      return project;
    }
  }
}
