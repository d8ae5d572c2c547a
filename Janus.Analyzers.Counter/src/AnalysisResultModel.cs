namespace Janus.Analyzers.Counter
{
    //Class created for an easice usage of propagating the results
    public class AnalysisResultModel
    {
        public int UniquePackagesCount { get; set; }
        public int AnnotatedUniquePackagesCount { get; set; }

        public override string ToString()
        {
            // The labels are padded so both values start in the same column, and the lines are
            // joined with a bare "\n" on every platform.
            return $"UniquePackagesCount:           {UniquePackagesCount}\n" +
                $"AnnotatedUniquePackagesCount:  {AnnotatedUniquePackagesCount}";
        }
    }
}
