/*
 * Runs the scripting layer through its public entry points. RPNParser.ParseScript is checked for
 * arithmetic, branches, loops, strings, display formats and the order of assignments and commands.
 * RPNValidator.IsRpnValid is checked on the row shapes the runner takes, AaoCmdList.IntArg on a
 * command argument computed on the stack, and Definitions.SetPackageActive on a package list file.
 * Most tests read one parse entry through Result. Only the package test touches shared state: it
 * redirects the roaming data folder through an environment variable, then restores it and deletes
 * its files in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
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
        /// <summary>
        /// Single fails the test unless exactly one parsed entry is named "result".
        /// </summary>
        private static RPNAssignment Result(string script)
        {
            return new RPNParser().ParseScript(script).Single(a => a.varEvtId == "result");
        }

        /// <summary>
        /// Worked cases: "10 4 - 4 /" is (10 − 4) / 4 = 1.5, and true comparisons push 1. The
        /// nested loop runs its body twice, each time adding 1 three times and then 10, so 0 + 2 ×
        /// 13 = 26. The leading %1% display section leaves the numeric result of "2 3 +" at 5.
        /// </summary>
        [Theory]
        [InlineData("2 3 + 4 *", 20)]
        [InlineData("10 4 - 4 /", 1.5)]
        [InlineData("7 2 >", 1)]
        [InlineData("3 3 ==", 1)]
        [InlineData("3 1 > if{ 10 } els{ 20 }", 10)]
        [InlineData("1 3 > if{ 10 } els{ 20 }", 20)]
        [InlineData("5 0 10 rng", 1)]
        [InlineData("0 2 iterate{ 3 iterate{ 1 + }next 10 + }next", 26)]
        [InlineData("%1%{if}on{end} 2 3 +", 5)]
        public void NumbersComparisonsAndBranchesEvaluate(string script, double expected)
        {
            Assert.Equal(expected, Result(script).value, 6);
        }

        /// <summary>
        /// The format after the number keeps its field width. 3.14159 with 10.2f is padded to ten
        /// characters, six spaces and "3.14", and .2f on 0.5 gives ".50" with no leading zero.
        /// </summary>
        [Theory]
        [InlineData("%3.14159%!10.2f!", "      3.14")]
        [InlineData("%0.5%!.2f!", ".50")]
        public void FloatDisplayFormatsKeepTheirWidth(string script, string expected)
        {
            Assert.Equal(expected, Result(script).strValue);
        }

        [Fact]
        public void StringsConcatenate()
        {
            Assert.Equal("abcd", Result("'ab' 'cd' scat").strValue);
        }

        [Fact]
        public void ParseScriptYieldsTheAssignmentsAndCommandsInOrder()
        {
            // Each (>R:…) target becomes its own entry holding the stack value at that point. The
            // %1 in the SPEAK command is filled from the stack, so 42 ends up in the command text
            // rather than in an assignment.
            List<RPNAssignment> assignments = new RPNParser().ParseScript("5 2 * (>R:assivar0) 'hi' (>R:assiStrvar1) 42 (SPEAK:altitude %1)");

            Assert.Equal(3, assignments.Count);
            Assert.Equal("(>R:assivar0)", assignments[0].varEvtId);
            Assert.Equal(10, assignments[0].value);
            Assert.Equal("(>R:assiStrvar1)", assignments[1].varEvtId);
            Assert.Equal("hi", assignments[1].strValue);
            Assert.True(assignments[2].isAaoCommand);
            Assert.Equal("(SPEAK:altitude 42)", assignments[2].varEvtId);
        }

        // Rows as the script runner takes them: reads of other scripts and Windows variables,
        // listener and repeat headers, macros, SIMPROC, and the gates and reminders of checklists
        // and conversations. An unknown operator is reported wherever it stands.
        [Theory]
        [InlineData("(L:Speed) 10 + (>L:Speed) 'x' (>L:Name, String)", true)]
        [InlineData("(S:Altitude) 100 + (>L:Alt) (S:Name, String) (WINVAR:Pilot) scat (>L:Who, String)", true)]
        [InlineData("(LISTEN_FOR_RPN:(L:Gear) 1 ==|remote) (SPEAK:gear down)", true)]
        [InlineData("(LISTEN_FOR_K:GEAR_UP) 0 (>L:Gear)", true)]
        [InlineData("<Macro Name=\"flaps\">1 (>K:FLAPS_INCR)</Macro>", true)]
        [InlineData("@flaps @speed 2 * (>L:Speed)", true)]
        [InlineData("SIMPROC:(A:FLAPS HANDLE INDEX, Number) 1 + (>K:FLAPS_SET)", true)]
        [InlineData("[(L:Gear) 1 ==|SKIP] (SPEAK:gear is down)", true)]
        [InlineData("[*checked|set*] (SPEAK:flaps)", true)]
        [InlineData("*(SPEAK:please check the flaps)*", true)]
        [InlineData("1 2 plusx (>L:Speed)", false)]
        [InlineData("(LISTEN_FOR_RPN:(L:Gear) 1 plusx) (SPEAK:gear down)", false)]
        [InlineData("(REPEAT_UNTIL_RPN:(L:Count) 10 <) 1 plusx (>L:Count)", false)]
        [InlineData("[(L:Gear) 1 plusx] (SPEAK:gear is down)", false)]
        [InlineData("[(L:Gear) 1 ==] 1 plusx (>L:Count)", false)]
        [InlineData("*1 plusx (>L:Count)*", false)]
        public void ValidatorAcceptsWhatTheRunnerRunsAndReportsUnknownOperators(string row, bool valid)
        {
            // Distinct collapses repeated reports of one operator, so each invalid row is expected
            // to yield exactly one message and a valid row none.
            List<string> errors = new List<string>();
            Assert.Equal(valid, new RPNValidator().IsRpnValid(row, errors));
            Assert.Equal(valid ? "" : "Unknown operator: plusx", string.Join("; ", errors.Distinct()));
        }

        [Fact]
        public void ComputedSoundArgumentIsRounded()
        {
            // The volume of "(SOUNDVOLUME:name|%1)" comes from the stack, here 42.5.
            string cmd = new RPNParser().ParseScript("85 2 / (SOUNDVOLUME:engine|%1)").Single(a => a.isAaoCommand).varEvtId;
            // Trimming the closing parenthesis and splitting on | gives "(SOUNDVOLUME:engine" and
            // "42.5". IntArg reads index 1, and the expected 43 shows 42.5 rounded up.
            Assert.Equal(43, AaoCmdList.IntArg(cmd.TrimEnd(')').Split('|'), 1, 100));
        }

        [Fact]
        public void AddonCommandsSetThePackageActiveInContentXml()
        {
            // The simulator's folder as the profile finds it: the one holding UserCfg.opt, under a
            // roaming data folder (XDG_CONFIG_HOME under Mono) of the test's own.
            string oldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // A GUID-named folder keeps runs apart. Pointing XDG_CONFIG_HOME there moves
            // ApplicationData, so the simulator folder below is created inside it.
            string configHome = Path.Combine(Path.GetTempPath(), "addon_tests_" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft Flight Simulator");
            string content = Path.Combine(folder, "Content.xml");
            Directory.CreateDirectory(folder);
            try
            {
                // InstalledPackagesPath points back at the same folder, the one that also holds
                // Content.xml.
                File.WriteAllText(Path.Combine(folder, "UserCfg.opt"), "InstalledPackagesPath \"" + folder + "\"\n");
                File.WriteAllText(content, "<Content>\n  <Package name=\"fs-base\" active=\"true\"/>\n  <Package name=\"my-livery\" active=\"true\"/>\n</Content>");

                // One listed package is switched off and one unlisted package switched on. The
                // expected list shows the existing entry edited in place, fs-base untouched, and
                // the new package appended at the end.
                Definitions.SetPackageActive("my-livery", false);
                Definitions.SetPackageActive("my-scenery", true);

                Assert.Equal(new[] { "fs-base true", "my-livery false", "my-scenery true" },
                    XDocument.Load(content).Root.Elements("Package").Select(p => p.Attribute("name").Value + " " + p.Attribute("active").Value));
            }
            finally
            {
                // The variable is restored before the folder is deleted, so later tests see the
                // normal data folder even after a failed assertion.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfigHome);
                Directory.Delete(configHome, true);
            }
        }
    }
}
