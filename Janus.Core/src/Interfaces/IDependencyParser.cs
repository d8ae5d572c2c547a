/*
 * Parses a solution or project at a path into model items.
 */
using Janus.Core.Models;

namespace Janus.Core.Interfaces
{
    public interface IDependencyParser
    {
        SolutionItem ParseSolution(string path);

        ProjectItem ParseProject(string path);
    }
}
