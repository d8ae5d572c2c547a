/*
 * Shared success-and-errors result extended with an imported list of dependency items.
 */
using System.Collections.Generic;
using Janus.Core.Models;
using Janus.Core.Models.Results;

namespace Janus.Core.Models.Results
{
    public class ImportDependecyResult : GenericResult
    {
        public IList<DependencyItem> Result { get; set; }
    }
}
