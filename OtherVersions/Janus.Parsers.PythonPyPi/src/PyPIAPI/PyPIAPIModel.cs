/*
 * Classes shaped for System.Text.Json to deserialize PyPI package metadata in GetPackageMetadata.
 * Property names are lowercase with underscores so they match the JSON keys, because the default
 * options compare names case-sensitively.
 */
using System.Collections.Generic;

namespace Janus.Parsers.PythonPyPi.PyPIAPI

{
    public class PyPIMetadataRoot
    {
        public PyPIMetadataInfo info { get; set; }
        public int last_serial { get; set; }
        /// <summary>
        /// Properties typed object receive a JsonElement, so their contents are left for the reader
        /// to inspect.
        /// </summary>
        public object releases { get; set; }
        public IList<PyPIMetadataUrls> urls { get; set; }
        public IList<object> vulnerabilities { get; set; }
    }

    public class PyPIMetadataInfo
    {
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

    /// <summary>
    /// One entry of urls: a distribution file's packagetype and its download url.
    /// </summary>
    public class PyPIMetadataUrls
    {
        public string packagetype { get; set; }
        public string url { get; set; }
    }
}
