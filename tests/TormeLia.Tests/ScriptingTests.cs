using System.Collections.Generic;
using System.Linq;
using TormeLia.Scripting;
using Xunit;

namespace TormeLia.Tests
{
    /// <summary>
    /// The RPN script language as the script runner uses it: ProcessScript renames every
    /// assignment target to "(>R:assivarN)" / "(>R:assiStrvarN)" and takes the assignments and
    /// commands that ParseScript returns; what is left on the stacks comes back as "result".
    /// </summary>
    public class ScriptingTests
    {
        private static RPNAssignment Result(string script)
        {
            return new RPNParser().ParseScript(script).Single(a => a.varEvtId == "result");
        }

        [Theory]
        [InlineData("2 3 + 4 *", 20)]
        [InlineData("10 4 - 4 /", 1.5)]
        [InlineData("7 2 >", 1)]
        [InlineData("3 3 ==", 1)]
        [InlineData("3 1 > if{ 10 } els{ 20 }", 10)]
        [InlineData("1 3 > if{ 10 } els{ 20 }", 20)]
        public void NumbersComparisonsAndBranchesEvaluate(string script, double expected)
        {
            Assert.Equal(expected, Result(script).value, 6);
        }

        [Fact]
        public void StringsConcatenate()
        {
            Assert.Equal("abcd", Result("'ab' 'cd' scat").strValue);
        }

        [Fact]
        public void ParseScriptYieldsTheAssignmentsAndCommandsInOrder()
        {
            List<RPNAssignment> assignments = new RPNParser().ParseScript("5 2 * (>R:assivar0) 'hi' (>R:assiStrvar1) 42 (SPEAK:altitude %1)");

            Assert.Equal(3, assignments.Count);
            Assert.Equal("(>R:assivar0)", assignments[0].varEvtId);
            Assert.Equal(10, assignments[0].value);
            Assert.Equal("(>R:assiStrvar1)", assignments[1].varEvtId);
            Assert.Equal("hi", assignments[1].strValue);
            Assert.True(assignments[2].isAaoCommand);
            Assert.Equal("(SPEAK:altitude 42)", assignments[2].varEvtId);
        }

        [Fact]
        public void ValidatorAcceptsAValidRowAndReportsAnUnknownOperator()
        {
            RPNValidator validator = new RPNValidator();
            List<string> errors = new List<string>();

            Assert.True(validator.IsRpnValid("(L:Speed) 10 + (>L:Speed) 'x' (>L:Name, String)", errors));
            Assert.Empty(errors);

            Assert.False(validator.IsRpnValid("1 2 plusx (>L:Speed)", errors));
            Assert.Contains(errors, e => e.Contains("plusx"));
        }
    }
}
