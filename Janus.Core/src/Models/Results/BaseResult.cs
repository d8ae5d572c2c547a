/*
 * Shared result shape: a success flag and an error list that starts empty.
 */
using System.Collections.Generic;

namespace Janus.Core.Models.Results
{
    public class BaseResult
    {
        public bool OperationSuccessful { get; set; }
        public IList<string> Errors { get; set; } = new List<string>();
    }
}
