/*
 * Runs the console host's Main with argument lists and checks its captured output and return
 * codes: 0 when every step ran, 1 when a step ended with no outcome, and 2 for an unknown step or
 * assignment name. The last two tests drive PlayRecording directly through a Scripter and show
 * that the step stays open after sending until either a dialer reply or the expiring timer ends
 * it.
 */
using System;
using System.IO;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class StartTests
    {
        private static int Start(out string output, params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter captured = new StringWriter();
            // Console.Out is restored in the finally block even if Main throws; output is assigned
            // there too, so it holds whatever was written up to that point.
            Console.SetOut(captured);
            try
            {
                return ScripterHost.Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = captured.ToString();
            }
        }

        [Fact]
        public void TheStartRunsStepsByClassNameInOneSession()
        {
            string output;
            // The --set value t9 and NewAgent=bob both show up in the line sent for AgentLogin;
            // --reply gives that step its dialer reply, and --then runs StringConcat in the same
            // session.
            int rc = Start(out output, "--set", "TenantDescriptor=t9", "AgentLogin", "NewAgent=bob",
                "--reply", "CG:AG:ER\\TK$TK", "--then", "StringConcat", "InputString1=ab", "InputString2=cd");

            Assert.Equal(0, rc);
            Assert.Contains("> CG:AG:AL\\ANbob\\TDt9\\TK", output);
            Assert.Contains("Outcome: Failed", output);
            Assert.Contains("Outcome: Next", output);
            Assert.Contains("OutputString = abcd", output);
        }

        [Fact]
        public void TheStartFailsWhenAStepHasNoOutcome()
        {
            string output;
            // A wait timeout that is not a number throws when it is set, before any outcome.
            Assert.Equal(1, Start(out output, "WaitTransferComplete", "Timeout=soon"));
            Assert.Contains("No outcome", output);
            Assert.Equal(2, Start(out output, "NoSuchStep"));
            // The misspelled assignment name "InputStrin1" is rejected just like an unknown step,
            // with code 2.
            Assert.Equal(2, Start(out output, "StringConcat", "InputStrin1=ab"));
        }

        [Fact]
        public void AStepEndsOnTheDialersReply()
        {
            Scripter session = Session.Step<PlayRecording>("SymbolicName=hello");
            Assert.Equal("CG:AG:PM\\ANagent1\\TDtenant1\\SNhello", session.Sent());
            // Sending alone does not finish the step; it waits for the reply below.
            Assert.False(session.Finished);

            session.Reply("CG:AG:PS\\RS1");

            Assert.Equal("Success", session.Outcome);
        }

        [Fact]
        public void AStepEndsOnItsTimer()
        {
            Scripter session = Session.Step<PlayRecording>("SymbolicName=hello");

            // ExpireTimer is expected to return true here, and firing it ends the step with Fail
            // and a timeout error.
            Assert.True(session.ExpireTimer());

            Assert.Equal("Fail", session.Outcome);
            Assert.Contains("PlayRecording timed out", session.Errors);
        }
    }
}
