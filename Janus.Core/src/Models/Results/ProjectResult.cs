/*
 * Result carrying a list of ProjectItem nodes with the flag and errors.
 */
using System.Collections.Generic;

namespace Janus.Core.Models.Results
{
    public class ProjectResult : BaseResult
    {
        public IList<ProjectItem> Result { get; set; }
    }
}
