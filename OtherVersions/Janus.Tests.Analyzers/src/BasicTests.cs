/*
 * Unit tests for analyses: the static Success and Failure analyses must report success and
 * failure, and basic analyses must return the value their functions produce, including chained
 * functions applied to an input.
 */
using Janus.Analyzers;
using Janus.Heuristics;
using Janus.Requirements;
using Xunit;
using Xunit.Abstractions;

namespace Janus.Tests.Analyzers
{
    public class BasicTests
    {
        [Fact]
        public void OperationSuccessfulTrue()
        {
            var operation = Analysis.Success;
            
            // The test expects the success check to work on a context built from two nulls.
            var ctx = new Core.Context(null, null);
            var res = operation.IsSuccessful(ctx);

            Assert.True(res);
        }
        
        [Fact]
        public void AnalysisWithResult()
        {
            var operation = new BasicAnalysis(() => "foo", null);

            var result = operation.GetValue(new()).Value;
            
            Assert.Equal("foo", result);
        }
        
        [Fact]
        public void AnalysisWithResultAndDependencies()
        {
            // The expected result needs the first function to run on the input and the second on
            // its output: "foo" becomes "foobar", then "foobarbaz".
            var operation = new BasicAnalysis<string, string>((result) => result + "bar", (a, _ctx) => a + "baz", null);

            var result = operation.GetValue(new() { Value = "foo"}).Value;
            
            Assert.Equal("foobarbaz", result);
        }
        
        [Fact]
        public void OperationSuccessfulFalse()
        {
            var operation = Analysis.Failure;
            
            var ctx = new Core.Context(null, null);
            var res = operation.IsSuccessful(ctx);

            Assert.False(res);
        }
    }
}
