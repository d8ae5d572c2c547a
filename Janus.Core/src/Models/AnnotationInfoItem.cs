using System;

namespace Janus.Core.Models
{
    /// <summary>
    /// One finding that an analyzer attaches to a dependency item or an edge.
    /// </summary>
    public class AnnotationInfoItem
    {
        public AnnotationInfoItem()
        {
            // None marks an item whose level an analyzer never set.
            InformationType = InformationLevel.None;
        }

        /// <summary>
        /// Name of the analyzer that created this information.
        /// </summary>
        public string AnalyzerName { get; set; }

        /// <summary>
        /// Version of the analyzer that created this information.
        /// </summary>
        public Version AnalyzerVersion { get; set; }

        /// <summary>
        /// Condition of the analyzer for which this information was created.
        /// </summary>
        public string AnalyzerCondition { get; set; }
        public InformationLevel InformationType { get; set; }
        public string Text { get; set; }


        public override string ToString()
        {
            return $"Analyzer: {AnalyzerName}, AnalyzerVersion: {AnalyzerVersion}, InformationLevel: {InformationType}, Condition: {AnalyzerCondition}, Report: {Text}";
        }

        /// <summary>
        /// Members carry no explicit values, so adding one before None shifts the numeric value of
        /// None.
        /// </summary>
        public enum InformationLevel
        {
            Info,
            Warn,
            Err,
            None
        }
    }
}
