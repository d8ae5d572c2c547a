/*
 * Base result: a success flag, false by default, and an error list.
 */
using System.Collections.Generic;

namespace Janus.Core.Models.Results
{
    public class GenericResult
    {
        public bool OperationSucessfull { get; set; }
        /// <summary>
        /// Starts null, because nothing here creates the list.
        /// </summary>
        public IList<string> Errors { get; set; }
    }
}
