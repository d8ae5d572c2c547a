/*
 * Plain classes that Newtonsoft.Json fills. PyPIDepTreeItem receives the resolver's JSON tree and
 * nests through its dependencies list. PyPIMetadataRoot, with PyPIMetadataInfo and
 * PyPIMetadataUrls, receives one release's data from the index's JSON API. The constructors create
 * the collections up front, so a key absent from the JSON leaves an empty list instead of null.
 */
using Janus.Core.Models;
using System.Collections.Generic;

namespace Janus.Parsers.PythonPyPi.PyPIAPI
{
    public class PyPIDepTreeItem
    {
        public PyPIDepTreeItem()
        {
            dependencies = new List<PyPIDepTreeItem>();
        }

        public string name { get; set; }
        public string extras_name { get; set; }
        public string version { get; set; }
        /// <summary>
        /// Requirement text that begins with the package name followed by comma-separated
        /// specifiers; AddPyPINodeToDependencyItem turns it into VersionLimit entries.
        /// </summary>
        public string pip_string { get; set; }

        /// <summary>
        /// Children in the resolved tree; the parser walks these breadth-first.
        /// </summary>
        public IList<PyPIDepTreeItem> dependencies { get; set; }
    }

    public class PyPIMetadataRoot
    {
        public PyPIMetadataRoot()
        {
            vulnerabilities = new List<object>();
            // The parser's fallback metadata relies on this empty list, so its download-link
            // lookup yields null instead of throwing.
            urls = new List<PyPIMetadataUrls>();
        }

        public PyPIMetadataInfo info { get; set; }
        public int last_serial { get; set; }
        /// <summary>
        /// Held as object because the parser reads no value from it.
        /// </summary>
        public object releases { get; set; }
        public IList<PyPIMetadataUrls> urls { get; set; }
        public IList<object> vulnerabilities { get; set; }
    }

    public class PyPIMetadataUrls
    {
        public PyPIMetadataUrls()
        {
        }

        /// <summary>
        /// Compared with "sdist" to choose the source distribution download link.
        /// </summary>
        public string packagetype { get; set; }
        public string url { get; set; }
    }

    public class PyPIMetadataInfo
    {
        public PyPIMetadataInfo()
        {
            classifiers = new List<string>();
        }

        public string author { get; set; }
        public string author_email { get; set; }
        public string bugtrack_url { get; set; }
        public IList<string> classifiers { get; set; }
        public string description { get; set; }
        public string description_content_type { get; set; }
        public string docs_url { get; set; }
        public string download_url { get; set; }
        public object downloads { get; set; }
        public string home_page { get; set; }
        public string keywords { get; set; }
        public string license { get; set; }
        public string name { get; set; }
        public string package_url { get; set; }
        public string project_url { get; set; }
        public object project_urls { get; set; }
        public string release_url { get; set; }
        public string summary { get; set; }
        public string version { get; set; }

        public class PyPIMetadataProjectUrls
        {
            public IList<object> Download { get; set; }
            public IList<object> Homepage { get; set; }
        }
    }
}
