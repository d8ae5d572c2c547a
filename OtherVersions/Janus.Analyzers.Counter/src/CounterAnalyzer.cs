/*
 * Exposes the counter analyzer's two calls, one taking a serialized data wrapper and one closing
 * the analysis, plus its result model.
 */
using Janus.Core.Models;

namespace Janus.Analyzers.Counter
{
    public class CounterAnalyzer
    {
        #region Properties

        /// <summary>
        /// Null until some caller assigns it.
        /// </summary>
        public AnalysisResultModel AnalyzerResult { get; set; }
        #endregion

        #region Public Methods
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
        }

        /// <summary>
        /// Finalizes the analysis stage of Janus.
        /// </summary>
        public void FinalizeAnalysis()
        {
        }
        #endregion
    }
}
