using System.Collections.Generic;
using System.Linq;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Fly.Tests
{
    /// <summary>Runs the tests in name order, with the one that quits the game last.</summary>
    public class QuitLast : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name == "QuitEndsTheGame")
                .ThenBy(t => t.TestMethod.TestClass.Class.Name).ThenBy(t => t.TestMethod.Method.Name);
        }
    }
}
