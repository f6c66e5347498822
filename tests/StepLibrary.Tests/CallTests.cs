/*
 * Checks the call steps that notify monitoring, send raw messages, test or end the call, play
 * prompts, capture digits, record, and tag the call. Each test runs a step on a Scripter, compares
 * the exact message sent with expected text, and then replies or expires the timer to reach an
 * outcome. Scripters built with Connected = false show that play and hang-up steps end at once
 * without sending. Several tests chain steps on one scripter through Then<T> and read its latest
 * Outcome.
 */
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class CallTests
    {
        [Fact]
        public void AlertMonitorAndSendSdmp()
        {
            // The alert goes out as NE on CG:MA with Scripter in FA, and the step moves on at once
            // with no reply.
            Scripter alert = Session.Step<AlertMonitor>("Message=disk full", "Severity=2");
            Assert.Equal("CG:MA:NE\\MSdisk full\\SE2\\TDtenant1\\FAScripter", alert.Sent());
            Assert.Equal("Next", alert.Outcome);

            // FullMessage is sent as given with a token appended; a bare MV reply, with no prefix
            // or token, moves on.
            Scripter sdmp = Session.Step<SendSDMP>("FullMessage=CG:US:XX\\ABc");
            Assert.Equal("CG:US:XX\\ABc\\TK" + sdmp.LastToken, sdmp.Sent());
            sdmp.Reply("MV");
            Assert.Equal("Next", sdmp.Outcome);
        }

        [Fact]
        public void SendSdmpErrorsAndTimer()
        {
            Scripter error = Session.Step<SendSDMP>("FullMessage=CG:US:XX");
            // An error without this step's token is ignored; CG:CA:ER with the token ends on
            // Failed, though the message sent was under CG:US.
            error.Reply("ER\\TKnot-mine");
            Assert.False(error.Finished);
            error.Reply("CG:CA:ER\\TK" + error.LastToken);
            Assert.Equal("Failed", error.Outcome);

            Scripter timer = Session.Step<SendSDMP>("FullMessage=CG:US:XX");
            timer.ExpireTimer();
            Assert.Equal("Failed", timer.Outcome);
        }

        [Fact]
        public void CallState()
        {
            // IsConnected answers from the scripter's Connected flag.
            Assert.Equal("Yes", Session.Step<IsConnected>().Outcome);
            Assert.Equal("No", new Scripter { Connected = false }.Then<IsConnected>().Outcome);

            // WaitHangup stays open until a CE reply arrives.
            Scripter wait = Session.Step<WaitHangup>();
            Assert.False(wait.Finished);
            wait.Reply("CG:AG:CE");
            Assert.Equal("Next", wait.Outcome);

            // PlayMessage is trimmed, so " bye " is sent as PMbye; the step still waits for CE
            // before moving on.
            Scripter hangup = Session.Step<HangupCall>("PlayMessage= bye ");
            Assert.Equal("CG:AG:SW\\ANagent1\\TDtenant1\\PMbye", hangup.Sent());
            hangup.Reply("CG:AG:CE");
            Assert.Equal("Next", hangup.Outcome);
        }

        [Fact]
        public void HangingUpWithoutACall()
        {
            Scripter session = new Scripter { Connected = false };
            // Without a call, both hang-up steps move on at once and send nothing.
            Assert.Equal("Next", session.Then<HangupCall>().Outcome);
            Assert.Equal("Next", session.Then<WaitHangup>().Outcome);
            Assert.Empty(session.Dialer.Sent);

            // In follow-up the call is still hung up, and the timer moves on when no CE comes.
            Scripter followUp = new Scripter { Connected = false, InFollowUp = true }.Then<HangupCall>();
            // The SW message has no PM field because no PlayMessage is given.
            Assert.Equal("CG:AG:SW\\ANagent1\\TDtenant1", followUp.Sent());
            followUp.ExpireTimer();
            Assert.Equal("Next", followUp.Outcome);
        }

        [Fact]
        public void PlayingOnce()
        {
            Scripter recording = Session.Step<PlayRecording>("SymbolicName=hello");
            Assert.Equal("CG:AG:PM\\ANagent1\\TDtenant1\\SNhello", recording.Sent());
            // A PS answer with RS1 is Success.
            recording.Reply("CG:AG:PS\\RS1");
            Assert.Equal("Success", recording.Outcome);

            // Backslashes in RecordingFile become forward slashes in RF, so C:\rec\a.wav goes out
            // as C:/rec/a.wav; RS2 is Fail.
            Scripter file = Session.Step<PlayFile>("RecordingFile=C:\\rec\\a.wav");
            Assert.Equal("CG:AG:PM\\ANagent1\\TDtenant1\\RFC:/rec/a.wav", file.Sent());
            file.Reply("CG:AG:PS\\RS2");
            Assert.Equal("Fail", file.Outcome);

            Scripter speech = Session.Step<PlayTextToSpeech>("SpeechText=Hello there");
            Assert.Equal("CG:AG:PM\\ANagent1\\TDtenant1\\SPHello there", speech.Sent());
            // RS3 does not finish text-to-speech; a CE ends it on Call Ended.
            speech.Reply("CG:AG:PS\\RS3");
            Assert.False(speech.Finished);
            speech.Reply("CG:AG:CE");
            Assert.Equal("Call Ended", speech.Outcome);
        }

        [Fact]
        public void PlayingWithoutACallEndsAtOnce()
        {
            // One disconnected scripter runs all three play steps in turn; each ends on Call Ended
            // and the dialer stays empty.
            Scripter session = new Scripter { Connected = false };
            Assert.Equal("Call Ended", session.Then<PlayRecording>("SymbolicName=hello").Outcome);
            Assert.Equal("Call Ended", session.Then<PlayLoop>("SymbolicName=hello").Outcome);
            Assert.Equal("Call Ended", session.Then<PlayTTSAndCapture>("SpeechText=hi").Outcome);
            Assert.Empty(session.Dialer.Sent);
        }

        [Fact]
        public void PlayLoops()
        {
            // Loop steps send a PL message and move on at once without a reply; StopPlayLoop sends
            // PL with neither SN nor RF.
            Scripter session = Session.Step<PlayLoop>("SymbolicName=music");
            Assert.Equal("CG:AG:PL\\ANagent1\\TDtenant1\\SNmusic", session.Sent());
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("CG:AG:PL\\ANagent1\\TDtenant1\\RFd:/hold.wav", session.Then<PlayLoopFile>("RecordingFile=d:\\hold.wav").Sent());
            Assert.Equal("Next", session.Outcome);
            Assert.Equal("CG:AG:PL\\ANagent1\\TDtenant1", session.Then<StopPlayLoop>().Sent());
            Assert.Equal("Next", session.Outcome);
        }

        [Fact]
        public void PlayAndCapture()
        {
            // The capture message carries DL and DH from the digit range, empty VD and CX, ED from
            // TerminatingDigits, and the prompt last; FC with RS0 is Success, and its DZ digits
            // come out as DigitData.
            Scripter recording = Session.Step<PlayRecordingAndCapture>("SymbolicName=menu", "DigitsLow=1", "DigitsHigh=4", "TerminatingDigits=#");
            Assert.Equal("CG:AG:PC\\ANagent1\\TDtenant1\\DL1\\DH4\\VD\\CX\\ED#\\SNmenu", recording.Sent());
            recording.Reply("CG:AG:FC\\RS0\\DZ1234");
            Assert.Equal("Success", recording.Outcome);
            Assert.Equal("1234", recording.Output("DigitData"));

            Scripter file = Session.Step<PlayFileAndCapture>("RecordingFile=c:\\m.wav");
            Assert.Contains("\\RFc:/m.wav", file.Sent());
            // An FC answer under the CG:US prefix is still taken; RS1 gives Timeout, and RS2 below
            // gives Aborted.
            file.Reply("CG:US:FC\\RS1");
            Assert.Equal("Timeout", file.Outcome);

            Scripter speech = Session.Step<PlayTTSAndCapture>("SpeechText=Press one");
            Assert.EndsWith("\\SPPress one", speech.Sent());
            speech.Reply("CG:AG:FC\\RS2\\DZ");
            Assert.Equal("Aborted", speech.Outcome);
        }

        [Fact]
        public void CapturedDigitsChooseARuntimeBranch()
        {
            Scripter branch = new Scripter();
            // Begin passes runtime branch names 1 and 2; the captured digit 2 matches one, so that
            // branch becomes the outcome, where RS1 gave Timeout in the file case.
            branch.Begin(typeof(PlayRecordingAndCapture), new[] { "SymbolicName=menu" }, new[] { "1", "2" });
            branch.Reply("CG:AG:FC\\RS1\\DZ2");
            Assert.Equal("2", branch.Outcome);

            Scripter noBranch = new Scripter();
            noBranch.Begin(typeof(PlayRecordingAndCapture), new[] { "SymbolicName=menu" }, new[] { "1", "2" });
            // Digit 3 matches no branch and RS9 gives Fail, but DigitData still holds the 3.
            noBranch.Reply("CG:AG:FC\\RS9\\DZ3");
            Assert.Equal("Fail", noBranch.Outcome);
            Assert.Equal("3", noBranch.Output("DigitData"));

            Scripter timer = Session.Step<PlayTTSAndCapture>("SpeechText=hi");
            timer.ExpireTimer();
            Assert.Equal("Fail", timer.Outcome);
        }

        [Fact]
        public void Recording()
        {
            Scripter start = Session.Step<StartRecording>("FileName=c:\\rec\\call.wav", "RecordingKey=k1");
            // StartRecording sends MF0, the file path with forward slashes in RF, the key in KY,
            // the token, and ON.
            Assert.Equal("CG:AG:RR\\ANagent1\\TDtenant1\\MF0\\RFc:/rec/call.wav\\KYk1\\TK" + start.LastToken + "\\ON", start.Sent());
            // Another recording's reply in the same session is not this step's.
            start.Reply("CG:AG:RA\\RS2\\ON\\KYk2");
            Assert.False(start.Finished);
            // The answer naming key k1 with RS1 is Success.
            start.Reply("CG:AG:RA\\RS1\\ON\\KYk1");
            Assert.Equal("Success", start.Outcome);

            Scripter stop = Session.Step<StopRecording>("RecordingKey=k1");
            // Stopping sends only the key and the token; RS0 gives Next.
            Assert.Equal("CG:AG:RR\\ANagent1\\TDtenant1\\KYk1\\TK" + stop.LastToken, stop.Sent());
            stop.Reply("CG:AG:RA\\RS0");
            Assert.Equal("Next", stop.Outcome);

            Scripter mute = Session.Step<StartMuteRecording>();
            // Mute recording uses RM with RC after the token; starting adds ON, and MK RS0 with ON
            // is Success, while stopping leaves ON out and moves on to Next even for RS2.
            Assert.Equal("CG:AG:RM\\ANagent1\\TDtenant1\\TK" + mute.LastToken + "\\RC\\ON", mute.Sent());
            mute.Reply("CG:AG:MK\\RS0\\ON");
            Assert.Equal("Success", mute.Outcome);

            Scripter unmute = Session.Step<StopMuteRecording>();
            Assert.Equal("CG:AG:RM\\ANagent1\\TDtenant1\\TK" + unmute.LastToken + "\\RC", unmute.Sent());
            unmute.Reply("CG:AG:MK\\RS2");
            Assert.Equal("Next", unmute.Outcome);
        }

        [Fact]
        public void RecordingRules()
        {
            // Already recording this key on a call that is no transfer: nothing to do.
            Scripter already = new Scripter();
            already.CallRecord["IsTransfer"] = "false";
            already.RecordingKeys.Add("k1");
            Assert.Equal("Success", already.Then<StartRecording>("RecordingKey=k1").Outcome);
            // StartMuteRecording on a fresh scripter with the same IsTransfer value ends on Fail
            // instead.
            Assert.Equal("Fail", new Scripter { CallRecord = { { "IsTransfer", "false" } } }.Then<StartMuteRecording>().Outcome);
            Assert.Empty(already.Dialer.Sent);

            Scripter denied = Session.Step<StartRecording>();
            // A plain StartRecording answered with RS0 ends on Fail; mute errors and timeouts also
            // give Fail, but a StopRecording timeout gives Next.
            denied.Reply("CG:AG:RA\\RS0");
            Assert.Equal("Fail", denied.Outcome);
            Scripter error = Session.Step<StartMuteRecording>();
            error.Reply("CG:AG:ER\\TK" + error.LastToken);
            Assert.Equal("Fail", error.Outcome);
            Scripter muteTimer = Session.Step<StartMuteRecording>();
            muteTimer.ExpireTimer();
            Assert.Equal("Fail", muteTimer.Outcome);
            Scripter stopTimer = Session.Step<StopRecording>();
            stopTimer.ExpireTimer();
            Assert.Equal("Next", stopTimer.Outcome);
        }

        [Fact]
        public void CallSessionUpdates()
        {
            // SetEndpointFocus sends FT and moves on at once.
            Scripter focus = Session.Step<SetEndpointFocus>();
            Assert.Equal("CG:AG:FT\\TDtenant1\\ANagent1", focus.Sent());
            Assert.Equal("Next", focus.Outcome);

            // Empty tags such as T2 are left out; the rest go out in T1, T6 order.
            Scripter tags = Session.Step<SetTags>("T1=gold", "T2=", "T6=vip");
            Assert.Equal("CG:AG:ST\\ANagent1\\TDtenant1\\T1gold\\T6vip", tags.Sent());
            Assert.Equal("Next", tags.Outcome);
        }
    }
}
