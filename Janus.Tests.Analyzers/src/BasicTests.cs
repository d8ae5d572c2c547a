/*
 * Checks that an IAnalyzer mocked with Moq returns the AnalysisResult it was set up to return.
 * Every test follows the same steps: it sets up AnalyzeDependencies for one list instance, calls
 * it through analyzerMock.Object with that same list, and then asserts on OperationSuccessful. Two
 * of the tests also assert on ResultText. No real analyzer runs, so these tests cover only the
 * result model and how the mock is wired.
 */
using Janus.Core.Interfaces;
using Janus.Core.Models;
using Janus.Core.Models.Results;
using AnalysisResult = Janus.Core.Models.Results.AnalysisResult;
using Moq;
using System.Collections.Generic;
using Xunit;

namespace Janus.Tests.Analyzers
{
    public class BasicTests
    {
        [Fact]
        public void OperationSuccessfulTrue()
        {
            // Assemble
            var dependenciesToAnalyze = new List<DependencyItem>();
            var analyzerMock = new Mock<IAnalyzer>();
            // Moq matches this setup by comparing the argument with Equals, and List<T> compares
            // by reference. The call below must therefore pass this exact instance, because a
            // different list would get Moq's default return instead.
            analyzerMock.Setup(x => x.AnalyzeDependencies(dependenciesToAnalyze))
                .Returns(new AnalysisResult() { OperationSuccessful = true});

            // Act
            var result = analyzerMock.Object.AnalyzeDependencies(dependenciesToAnalyze);

            // Assert
            Assert.True(result.OperationSuccessful);
        }

        [Fact]
        public void AnalysisWithResult()
        {
            // Assemble
            var dependenciesToAnalyze = new List<DependencyItem>();
            // The same variable sets ResultText and serves as the expected value, so the assertion
            // holds whatever the text says.
            var expectedResult = "Matching depdendencies 2";
            var analyzerMock = new Mock<IAnalyzer>();
            analyzerMock.Setup(x => x.AnalyzeDependencies(dependenciesToAnalyze))
                .Returns(new AnalysisResult() { OperationSuccessful = true, ResultText = expectedResult});

            // Act
            var result = analyzerMock.Object.AnalyzeDependencies(dependenciesToAnalyze);

            // Assert
            Assert.True(result.OperationSuccessful);
            Assert.Equal(expectedResult, result.ResultText);
        }

        [Fact]
        public void AnalysisWithResultAndDependencies()
        {
            // Assemble
            var problematicDependency1 = new DependencyItem { Id = "Problematic1" };
            var problematicDependency2 = new DependencyItem { Id = "Problematic2" };
            var dependenciesToAnalyze = new List<DependencyItem>();
            var expectedResult = "Matching depdendencies 2";
            var analyzerMock = new Mock<IAnalyzer>();
            analyzerMock.Setup(x => x.AnalyzeDependencies(dependenciesToAnalyze))
                .Returns(new AnalysisResult() { OperationSuccessful = true, ResultText = expectedResult });

            // Act
            var result = analyzerMock.Object.AnalyzeDependencies(dependenciesToAnalyze);

            // Assert
            Assert.True(result.OperationSuccessful);
            Assert.Equal(expectedResult, result.ResultText);
        }

        [Fact]
        public void OperationSuccessfulFalse()
        {
            // Assemble
            var dependenciesToAnalyze = new List<DependencyItem>();
            var analyzerMock = new Mock<IAnalyzer>();
            // Mirrors OperationSuccessfulTrue: the configured false must come back unchanged
            // through the mock.
            analyzerMock.Setup(x => x.AnalyzeDependencies(dependenciesToAnalyze))
                .Returns(new AnalysisResult() { OperationSuccessful = false });

            // Act
            var result = analyzerMock.Object.AnalyzeDependencies(dependenciesToAnalyze);

            // Assert
            Assert.False(result.OperationSuccessful);
        }
    }
}
