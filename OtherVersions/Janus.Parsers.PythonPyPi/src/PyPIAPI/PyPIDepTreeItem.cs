/*
 * One node of the dependency tree read from the curl output; dependencies is null when the JSON
 * omits it.
 */
using System.Collections.Generic;

namespace Janus.Parsers.PythonPyPi.PyPIAPI
{
    public class PyPIDepTreeItem
    {
        public string name { get; set; }
        public string extras_name { get; set; }
        public string version { get; set; }
        public string pip_string { get; set; }
        public IList<PyPIDepTreeItem> dependencies { get; set; }
    }
}
