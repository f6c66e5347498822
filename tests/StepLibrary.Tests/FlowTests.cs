/*
 * Tests for the flow-control steps: script start and exit, branching on a value or at random,
 * pausing, looping over delimited values, permission checks, client shell commands and screen
 * steps. Most asserts read Outcome, the branch the last step ended on, together with its Output
 * values. LastOutcome runs one step on a fresh Scripter through Begin, with an explicit list of
 * return values offered. This lets tests see what a step picks when the branch it wants is or is
 * not among them. Steps that finish later, such as PauseStep, are awaited with Wait and a bound.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class FlowTests
    {
        [Fact]
        public void ScriptFlow()
        {
            // StartScript and BackStop take no assignments and pass straight to Next.
            Assert.Equal("Next", Session.Step<StartScript>().Outcome);
            Assert.Equal("Next", Session.Step<BackStop>().Outcome);
            Scripter assign = Session.Step<SimpleAssign>("Value=kept");
            Assert.Equal("Next", assign.Outcome);
            Assert.Equal("kept", assign.Output("Value"));

            // ExitScript ends both the script and the session, and hands ExitCode back unchanged
            // as text. With no UpdateBindings assignment, the flag comes out true.
            Scripter exit = Session.Step<ExitScript>("ExitCode=7");
            Assert.True(exit.ScriptEnded);
            Assert.True(exit.Finished);
            Assert.Equal("7", exit.ExitCode);
            Assert.True(exit.UpdateBindings);
            Assert.False(Session.Step<ExitScript>("ExitCode=7", "UpdateBindings=True").UpdateBindings);

            // A subscript is the host's to run: it ends without a branch.
            Scripter subscript = Session.Step<SubScriptStep>("FileName=sub.xml");
            // A handed-off subscript is told apart from a finished step by Finished being true
            // while Outcome is null.
            Assert.True(subscript.Finished);
            Assert.Null(subscript.Outcome);
        }

        [Fact]
        public void Branching()
        {
            // The match is exact: Gold picks Gold, while Bronze and lowercase gold both fall to
            // Default, which is not among the return values offered.
            Assert.Equal("Gold", LastOutcome(typeof(SwitchStep), new[] { "Value=Gold" }, "Gold", "Silver"));
            Assert.Equal("Default", LastOutcome(typeof(SwitchStep), new[] { "Value=Bronze" }, "Gold", "Silver"));
            Assert.Equal("Default", LastOutcome(typeof(SwitchStep), new[] { "Value=gold" }, "Gold"));

            // With sixty draws over three outcomes, the chance that every draw is the same is 3 ×
            // (1/3)^60, so at least two distinct outcomes are asserted.
            string[] outcomes = Enumerable.Range(0, 60).Select(i => LastOutcome(typeof(RandomStep), new[] { "Outcomes=3" }, "1", "2", "3")).ToArray();
            Assert.All(outcomes, o => Assert.Contains(o, new[] { "1", "2", "3" }));
            Assert.True(outcomes.Distinct().Count() > 1);
        }

        [Fact]
        public void RandomOutcomesWithoutABranchFallBackToOne()
        {
            // With Outcomes=10 but only 1 offered, every run yields 1. The same holds in the next
            // case, where 30 exceeds the two offered.
            Assert.All(Enumerable.Range(0, 20), i => Assert.Equal("1", LastOutcome(typeof(RandomStep), new[] { "Outcomes=10" }, "1")));
            // Out of range: traced, and one outcome is left.
            Assert.All(Enumerable.Range(0, 20), i => Assert.Equal("1", LastOutcome(typeof(RandomStep), new[] { "Outcomes=30" }, "1", "2")));
        }

        [Fact]
        public void PauseEndsAfterItsInterval()
        {
            // Timing starts before the step, so the test can check that the interval really
            // passed. 900 ms rather than 1000 leaves room for timer resolution.
            Stopwatch watch = Stopwatch.StartNew();
            Scripter pause = Session.Step<PauseStep>("Interval=1");
            // The pause is still unfinished when Step returns. Wait then delivers the outcome once
            // the one-second interval ends.
            Assert.False(pause.Finished);
            Assert.Equal("Next", pause.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(watch.ElapsedMilliseconds >= 900);

            // A non-numeric interval is recorded as exactly one error, and the step still moves on
            // to Next at once.
            Scripter bad = Session.Step<PauseStep>("Interval=soon");
            Assert.Equal("Next", bad.Outcome);
            Assert.Single(bad.Errors);
        }

        [Fact]
        public void LoopingOverValues()
        {
            Scripter session = new Scripter();
            // Each pass feeds RemainingValues back as the next Values. So 10,20,30 yields 10, then
            // 20, then 30, and the remaining empty list ends on End Loop.
            string values = "10,20,30";
            foreach (string expected in new[] { "10", "20", "30" })
            {
                session.Then<LoopOverValues>("Values=" + values, "Delimiter=,");
                Assert.Equal("Next", session.Outcome);
                Assert.Equal(expected, session.Output("NextValue"));
                values = session.Output("RemainingValues");
            }
            Assert.Equal("End Loop", session.Then<LoopOverValues>("Values=" + values, "Delimiter=,").Outcome);
        }

        [Fact]
        public void LoopDelimitersAtTheEdges()
        {
            // A leading delimiter gives an empty first value, and a trailing one leaves an empty
            // remainder. A lone delimiter ends the loop straight away rather than yielding two
            // empty values.
            Scripter leading = Session.Step<LoopOverValues>("Values=,20", "Delimiter=,");
            Assert.Equal("", leading.Output("NextValue"));
            Assert.Equal("20", leading.Output("RemainingValues"));
            Scripter trailing = Session.Step<LoopOverValues>("Values=10,", "Delimiter=,");
            Assert.Equal("", trailing.Output("RemainingValues"));
            Assert.Equal("End Loop", Session.Step<LoopOverValues>("Values=,", "Delimiter=,").Outcome);
            // A name without "=" binds null.
            Assert.Equal("End Loop", Session.Step<LoopOverValues>("Values=1,2", "Delimiter").Outcome);
            // An empty delimiter also ends the loop rather than returning the whole string as one
            // value.
            Assert.Equal("End Loop", Session.Step<LoopOverValues>("Values=1,2", "Delimiter=").Outcome);
        }

        /// <summary>
        /// Each row gives a permission mask, two assignments and the expected branch. The same pair
        /// passes with mask 3 but fails with mask 1. Mask 0 passes when nothing is asked as Yes and
        /// fails once JobControl is asked as Yes.
        /// </summary>
        [Theory]
        [InlineData(3, "User=Yes", "Supervisor=Yes", "Pass")]
        [InlineData(1, "User=Yes", "Supervisor=Yes", "Fail")]
        [InlineData(0x0ff, "SuperUser=Yes", "User=yes", "Fail")]
        [InlineData(0xffff, "SuperUser=Yes", "CampaignAdmin=Yes", "Pass")]
        [InlineData(0, "User=No", "System=", "Pass")]
        [InlineData(0, "JobControl=Yes", "System=", "Fail")]
        public void CheckingUserPermissions(int mask, string first, string second, string outcome)
        {
            Scripter session = new Scripter { UserPermissions = mask };
            Assert.Equal(outcome, session.Then<CheckUserPermissions>(first, second).Outcome);
        }

        [Fact]
        public void ClientShellExecuteNowOrAtTheNextScreen()
        {
            // A temporary name with no file yet. touch creates it, so its appearance shows the
            // command ran.
            string now = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string later = now + ".later";
            Scripter session = new Scripter();

            session.Then<ClientShellExecute>("FileName=touch", "Parameters=" + now, "When=Now");
            Assert.Equal("Next", session.Outcome);
            Assert.True(Exists(now));

            // When=NextScreen holds the command back until a screen step runs. StandardMaster
            // triggers it below.
            session.Then<ClientShellExecute>("FileName=touch", "Parameters=" + later, "When=NextScreen");
            Assert.False(Exists(later));
            session.Then<Screens.StandardMaster>("__sysStatusAndTime=ready");
            Assert.True(Exists(later));
            File.Delete(now);
            File.Delete(later);
        }

        [Fact]
        public void ScreenSteps()
        {
            Scripter session = Session.Step<Screens.StandardMaster>("__sysStatusAndTime=ready");
            Assert.Equal("Next", session.Outcome);
            // The status input is consumed and does not come back as an output.
            Assert.DoesNotContain("__sysStatusAndTime", session.Outputs().Keys);

            session.Then<Screens.DataViewScreen>("Grid_Enabled=Yes", "Grid_XmlData=<rows/>", "Select=1");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("Yes", session.Output("Grid_Enabled"));
            Assert.Equal("1", session.Output("Select"));
            // Grid_SelectedRow is output as empty even though the test never assigned it.
            Assert.Equal("", session.Output("Grid_SelectedRow"));

            session.Then<Screens.Result>("SelectedKey=k1", "SelectedIndex=0");
            Assert.Equal("k1", session.Output("SelectedKey"));
            session.Then<Screens.DataFail>("Exit_Enabled=No");
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("No", session.Output("Exit_Enabled"));
        }

        private static string LastOutcome(Type step, string[] assignments, params string[] returnValues)
        {
            // A fresh Scripter for each call means no outcome or output carries over between
            // draws.
            Scripter session = new Scripter();
            session.Begin(step, assignments, returnValues);
            return session.Outcome;
        }

        /// <summary>A started command runs on its own; give it a moment.</summary>
        private static bool Exists(string path)
        {
            // Checks up to 50 times, 50 ms apart, so it gives up after about 2.5 seconds.
            for (int i = 0; i < 50 && !File.Exists(path); i++)
            {
                Thread.Sleep(50);
            }
            return File.Exists(path);
        }
    }
}
