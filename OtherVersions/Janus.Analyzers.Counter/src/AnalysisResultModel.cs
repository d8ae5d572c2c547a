/*
 * Holds two package counts and renders them as a short ratio report.
 */
namespace Janus.Analyzers.Counter
{
    public class AnalysisResultModel
    {
        #region Properties
        public int UniquePackagesCount { get; set; }
        public int AnnotatedUniquePackagesCount { get; set; }
        #endregion
        public override string ToString()
        {
            var output = "Janus Counter:\n";
            // The double cast avoids integer division; e.g. 2 of 3 prints 0.667.
            output += $"Code-To-Comment ratio : " +
                $"{((double)AnnotatedUniquePackagesCount / UniquePackagesCount):0.###}";

            return output;
        }
    }
}
