/*
 * Edge whose ends are ProjectItem nodes; SolutionItem lists its projects through it.
 */
namespace Janus.Core.Models
{
    public class ProjectEdge : GraphEdge<ProjectItem>
    {
        public ProjectEdge() : base()
        {
        }
    }
}
