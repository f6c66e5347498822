/*
 * Exercises the call-control steps by running each through a Scripter, checking the exact text it
 * sends, then feeding replies or expiring its timer and checking the outcome. The covered steps
 * include ending calls, dialing, follow-on calls, hold and mute, transfers and conferences,
 * re-queueing, and agent login and logout. Session.Step<T> gives a scripter whose messages carry
 * agent1, campaign1 and tenant1. new Scripter { ... }.Then<T> lets a test set call or media data
 * first. Many steps stamp a token into TK; tests read it back through LastToken so a reply can
 * match it or deliberately miss it, and they check that a reply with another token leaves the step
 * unfinished.
 */
using System;
using System.Globalization;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepLibrary;
using Xunit;

namespace StepLibrary.Tests
{
    public class CallControlTests
    {
        /// <summary>
        /// Parses the message the scripter sent with SoftdialMessage and reads one field by its
        /// tag; later asserts rely on it giving null when the tag is absent.
        /// </summary>
        private static string Field(Scripter session, string name)
        {
            return new SoftdialMessage(session.Sent()).GetString(name);
        }

        [Fact]
        public void EndingCalls()
        {
            // Built with CallData set, so the end-call message carries it as DT; AgentOutcome
            // fills AO and the T1 parameter passes through as a T1 field after an empty MD.
            Scripter transaction = new Scripter { CallData = "a=1" }.Then<EndCallTransaction>("AgentOutcome=5", "T1=x");
            Assert.Equal("CG:AG:TC\\DTa=1\\ANagent1\\AO5\\TDtenant1\\MD\\T1x\\TK" + transaction.LastToken, transaction.Sent());
            // A move-on reply with the step's own token finishes it on Next.
            transaction.Reply("CG:AG:MV\\TK" + transaction.LastToken);
            Assert.Equal("Next", transaction.Outcome);

            // The callback time comes from separate year, month, day, hour and minute parameters
            // and goes out in BT as an OLE Automation date.
            Scripter callback = Session.Step<EndCallWithCallback>("AgentOutcome=6", "CallbackYear=2027", "CallbackMonth=1", "CallbackDay=2", "CallbackHour=10", "CallbackMinute=30");
            // BT is parsed back to a double, so only its value is pinned here, not its text form.
            Assert.Equal(new DateTime(2027, 1, 2, 10, 30, 0).ToOADate(), double.Parse(Field(callback, "BT"), CultureInfo.InvariantCulture));
            callback.Reply("CG:AG:MV\\TK" + callback.LastToken);
            Assert.Equal("Next", callback.Outcome);

            // This variant reads a single ISO-style CallBackTime and sends CallbackNumber in BN.
            Scripter callback2 = Session.Step<EndCallWithCallback2>("AgentOutcome=5", "CallBackTime=2027-01-02T10:00:00", "CallbackNumber=0113");
            // Here BT's exact text is pinned: the OA date written with the invariant culture.
            Assert.Equal(new DateTime(2027, 1, 2, 10, 0, 0).ToOADate().ToString(CultureInfo.InvariantCulture), Field(callback2, "BT"));
            Assert.Equal("0113", Field(callback2, "BN"));
            callback2.Reply("CG:AG:MV\\TK" + callback2.LastToken);
            Assert.Equal("Next", callback2.Outcome);
        }

        [Fact]
        public void EndingCallsWithBadInputSendsNothing()
        {
            // Each case holds one input the step cannot use: a CallBackTime that is no date,
            // February 30 (which 2027 does not have), and a non-numeric SuccessRating.
            foreach (Scripter session in new[]
            {
                Session.Step<EndCallWithCallback2>("AgentOutcome=5", "CallBackTime=notadate"),
                Session.Step<EndCallWithCallback>("AgentOutcome=5", "CallbackYear=2027", "CallbackMonth=2", "CallbackDay=30", "CallbackHour=10", "CallbackMinute=0"),
                Session.Step<EndCallWithCallback2>("AgentOutcome=5", "CallBackTime=2027-01-02T10:00:00", "SuccessRating=high"),
            })
            {
                // Every bad input ends on Failed before anything reaches the dialer.
                Assert.Equal("Failed", session.Outcome);
                Assert.Empty(session.Dialer.Sent);
            }
        }

        [Fact]
        public void EndCallFields()
        {
            // With both call data sets given and PartialUpdate=Yes, DT carries UpdatedCallData;
            // the non-numeric AgentOutcome x is sent as AO 0, and Commitment and SuccessRating
            // pass through as CO and SR.
            Scripter partial = new Scripter { CallData = "a=1", UpdatedCallData = "b=2" }.Then<EndCallTransaction>("AgentOutcome=x", "PartialUpdate=Yes", "Commitment=2.5", "SuccessRating=3");
            Assert.Equal("b=2", Field(partial, "DT"));
            Assert.Equal("0", Field(partial, "AO"));
            Assert.Equal("2.5", Field(partial, "CO"));
            Assert.Equal("3", Field(partial, "SR"));

            // Optional fields are left out when empty.
            Scripter bare = Session.Step<EndCallWithCallback2>("AgentOutcome=5", "CallBackTime=2027-01-02T10:00:00");
            Assert.Null(Field(bare, "CO"));
            Assert.Null(Field(bare, "SR"));
            Assert.Null(Field(bare, "DT"));

            // A move-on reply with another token is ignored, while an error reply with the step's
            // own token ends it on Failed.
            Scripter wrongToken = Session.Step<EndCallTransaction>("AgentOutcome=1");
            wrongToken.Reply("CG:AG:MV\\TKother");
            Assert.False(wrongToken.Finished);
            wrongToken.Reply("CG:AG:ER\\TK" + wrongToken.LastToken);
            Assert.Equal("Failed", wrongToken.Outcome);
            // With no reply at all, timer expiry also ends on Failed.
            Scripter timer = Session.Step<EndCallTransaction>("AgentOutcome=1");
            timer.ExpireTimer();
            Assert.Equal("Failed", timer.Outcome);
        }

        [Fact]
        public void Dialing()
        {
            // BeginDial sends a BD message ending in an empty UE and the token; MV with that token
            // moves on.
            Scripter dial = Session.Step<BeginDial>();
            Assert.Equal("CG:AG:BD\\ANagent1\\CNcampaign1\\TDtenant1\\UE\\TK" + dial.LastToken, dial.Sent());
            dial.Reply("CG:AG:MV\\TK" + dial.LastToken);
            Assert.Equal("Next", dial.Outcome);

            // DontDial adds DD and, when AgentOutcome has a value, AO; the next assert shows an
            // empty AgentOutcome drops AO entirely.
            Scripter dontDial = Session.Step<DontDial>("AgentOutcome=0");
            Assert.StartsWith("CG:AG:BD\\ANagent1\\CNcampaign1\\TDtenant1\\DD\\AO0\\UE\\TK", dontDial.Sent());
            Assert.StartsWith("CG:AG:BD\\ANagent1\\CNcampaign1\\TDtenant1\\DD\\UE\\TK", Session.Step<DontDial>("AgentOutcome=").Sent());

            // AR gives Call Failed and CE gives Call Ended, both accepted without any TK field;
            // the ER case carries the token and gives Failed.
            Scripter wait = Session.Step<BeginDialAndWait>();
            wait.Reply("CG:AG:AR");
            Assert.Equal("Call Failed", wait.Outcome);
            wait = Session.Step<BeginDialAndWait>();
            wait.Reply("CG:AG:CE");
            Assert.Equal("Call Ended", wait.Outcome);
            wait = Session.Step<BeginDialAndWait>();
            wait.Reply("CG:AG:ER\\TK" + wait.LastToken);
            Assert.Equal("Failed", wait.Outcome);
        }

        [Fact]
        public void FollowOnCall()
        {
            // The step makes up a session ID starting with FC and the agent name, outputs it as
            // SessionID, and sends the same value in SI of an MC message, with PhoneNumber in TN.
            Scripter session = Session.Step<FollowOnCall>("PhoneNumber=0113");
            string sessionId = session.Output("SessionID");
            Assert.StartsWith("FCagent1", sessionId);
            Assert.Equal(sessionId, Field(session, "SI"));
            Assert.StartsWith("CG:AG:MC\\ANagent1\\CNcampaign1\\TDtenant1\\FC\\SI", session.Sent());
            Assert.Equal("0113", Field(session, "TN"));
            session.Reply("CG:AG:MV\\TKother");
            Assert.False(session.Finished);
            session.Reply("CG:AG:MV\\TK" + session.LastToken);
            Assert.Equal("Next", session.Outcome);

            // A second run gets a different generated ID; a given SessionID is used as is, and one
            // of 90 characters is cut to its first 80.
            Assert.NotEqual(sessionId, Session.Step<FollowOnCall>("PhoneNumber=0113").Output("SessionID"));
            Assert.Equal("mine", Session.Step<FollowOnCall>("SessionID=mine").Output("SessionID"));
            Assert.Equal(new string('s', 80), Session.Step<FollowOnCall>("SessionID=" + new string('s', 90)).Output("SessionID"));
        }

        [Fact]
        public void HoldAndMute()
        {
            // A lower-case on still adds the ON field, and BitFlag is appended after the token as
            // WH.
            Scripter hold = Session.Step<ToggleHold>("OnOff=on", "BitFlag=3");
            Assert.Equal("CG:AG:RH\\ANagent1\\CNcampaign1\\TDtenant1\\ON\\TK" + hold.LastToken + "\\WH3", hold.Sent());
            // An HA answer with RS0 gives Next.
            hold.Reply("CG:AG:HA\\RS0");
            Assert.Equal("Next", hold.Outcome);

            // Off leaves the ON field out; an MK answer with RS1 ends on Fail.
            Scripter mute = Session.Step<ToggleMute>("OnOff=Off");
            Assert.Equal("CG:AG:RM\\ANagent1\\CNcampaign1\\TDtenant1\\TK" + mute.LastToken, mute.Sent());
            mute.Reply("CG:AG:MK\\RS1");
            Assert.Equal("Fail", mute.Outcome);
        }

        [Fact]
        public void HoldAndMuteErrors()
        {
            Scripter hold = Session.Step<ToggleHold>("OnOff=On");
            // An HA answer without RS does not finish the step; the error reply carrying its token
            // ends it on Fail.
            hold.Reply("CG:AG:HA");
            Assert.False(hold.Finished);
            hold.Reply("CG:AG:ER\\TK" + hold.LastToken);
            Assert.Equal("Fail", hold.Outcome);

            Scripter mute = Session.Step<ToggleMute>("OnOff=On");
            mute.Reply("CG:AG:ER\\TK" + mute.LastToken);
            Assert.Equal("Fail", mute.Outcome);
        }

        [Fact]
        public void Transfers()
        {
            // With no ring timeout given, RI is 15; BL is sent empty, AE is filled from Extension,
            // and call data follows the token as DT with an empty MD.
            Scripter transfer = new Scripter { CallData = "a=1" }.Then<TransferCall>("Extension=201");
            Assert.Equal("CG:AG:TR\\ANagent1\\TDtenant1\\RI15\\BL\\A2\\AE201\\GA\\EX\\CL\\TK" + transfer.LastToken + "\\DTa=1\\MD", transfer.Sent());
            transfer.Reply("CG:AG:TA\\RS1");
            Assert.Equal("Success", transfer.Outcome);

            // RingTimeout and SecondAgent fill RI20 and A2bob, and no BL is sent; an RS1 answer
            // does not finish it, while RS4 ends it on Conference.
            Scripter supervised = Session.Step<SupervisedTransfer>("SecondAgent=bob", "RingTimeout=20");
            Assert.StartsWith("CG:AG:TR\\ANagent1\\TDtenant1\\RI20\\A2bob\\AE\\GA\\EX\\CL\\TK" + supervised.LastToken + "\\DT", supervised.Sent());
            supervised.Reply("CG:AG:TA\\RS1");
            Assert.False(supervised.Finished);
            supervised.Reply("CG:AG:TA\\RS4");
            Assert.Equal("Conference", supervised.Outcome);

            // The conference steps are told apart by a C field: C3 here, C4 with preconference and
            // C5 for hold; Conference also leaves BL out and ends on Drop for RS2.
            Scripter conference = Session.Step<Conference>("GroupAddress=sales");
            Assert.Contains("\\C3", conference.Sent());
            Assert.DoesNotContain("\\BL", conference.Sent());
            conference.Reply("CG:AG:TA\\RS2");
            Assert.Equal("Drop", conference.Outcome);

            Scripter preconf = Session.Step<ConferenceWithPreconf>("ExternalAddress=0113");
            Assert.Contains("\\C4", preconf.Sent());
            // RS0 gives No Transfer.
            preconf.Reply("CG:AG:TA\\RS0");
            Assert.Equal("No Transfer", preconf.Outcome);

            Scripter hold = Session.Step<ConferenceHold>("Extension=201");
            Assert.Contains("\\C5", hold.Sent());
            hold.Reply("CG:AG:TA\\RS4");
            Assert.Equal("Conference", hold.Outcome);

            // Releasing hold sends RH with WH1 and neither TD nor a token; an HA answer with RS1
            // ends on Failed-hook.
            Scripter release = Session.Step<ConferenceReleaseHold>();
            Assert.Equal("CG:AG:RH\\ANagent1\\CNcampaign1\\WH1", release.Sent());
            release.Reply("CG:AG:HA\\RS1");
            Assert.Equal("Failed-hook", release.Outcome);
        }

        [Fact]
        public void TransferErrorsAndTimers()
        {
            // An error with another token is ignored; with the step's own token, TransferCall ends
            // on No Transfer rather than Failed.
            Scripter error = Session.Step<TransferCall>("Extension=201");
            error.Reply("CG:AG:ER\\TKother");
            Assert.False(error.Finished);
            error.Reply("CG:AG:ER\\TK" + error.LastToken);
            Assert.Equal("No Transfer", error.Outcome);

            // Timer expiry gives No Transfer for a conference but Failed-telephony for releasing
            // hold.
            Scripter timer = Session.Step<Conference>("Extension=201");
            timer.ExpireTimer();
            Assert.Equal("No Transfer", timer.Outcome);
            Scripter release = Session.Step<ConferenceReleaseHold>();
            release.ExpireTimer();
            Assert.Equal("Failed-telephony", release.Outcome);
        }

        [Fact]
        public void TransferControl()
        {
            // PushTransfer sends TA with RS1 and succeeds when the answer carries RS1 too.
            Scripter push = Session.Step<PushTransfer>();
            Assert.Equal("CG:AG:TA\\ANagent1\\TDtenant1\\CNcampaign1\\RS1\\TK" + push.LastToken, push.Sent());
            push.Reply("CG:AG:TA\\RS1");
            Assert.Equal("Success", push.Outcome);

            // PullTransfer puts SessionID in SI first and sends RS0; an RS0 answer is Success.
            Scripter pull = Session.Step<PullTransfer>("SessionID=s1");
            Assert.Equal("CG:AG:TA\\SIs1\\ANagent1\\TDtenant1\\CNcampaign1\\RS0\\TK" + pull.LastToken, pull.Sent());
            pull.Reply("CG:AG:TA\\RS0");
            Assert.Equal("Success", pull.Outcome);

            // Adding a third party sends RS4; an RS2 answer ends on Drop.
            Scripter add = Session.Step<PreconferenceAdd3rdParty>();
            Assert.Contains("\\RS4\\TK", add.Sent());
            add.Reply("CG:AG:TA\\RS2");
            Assert.Equal("Drop", add.Outcome);

            // WaitTransferComplete sends nothing and waits for a CE; one naming this scripter's
            // own agent gives Complete.
            Scripter wait = Session.Step<WaitTransferComplete>();
            Assert.Empty(wait.Dialer.Sent);
            wait.Reply("CG:AG:CE\\ANagent1");
            Assert.Equal("Complete", wait.Outcome);
        }

        [Fact]
        public void TransferControlReplies()
        {
            Scripter push = Session.Step<PushTransfer>();
            // An answer whose RS differs from the one sent gives the step's own negative outcome:
            // No Push for RS0, No Pull for RS1.
            push.Reply("CG:AG:TA\\RS0");
            Assert.Equal("No Push", push.Outcome);
            Scripter pull = Session.Step<PullTransfer>();
            pull.Reply("CG:AG:TA\\RS1");
            Assert.Equal("No Pull", pull.Outcome);
            Scripter add = Session.Step<PreconferenceAdd3rdParty>();
            add.Reply("CG:AG:ER\\TK" + add.LastToken);
            Assert.Equal("No Add", add.Outcome);

            // A CE naming another agent ends on Pulled Back, and timer expiry on Timeout.
            Scripter other = Session.Step<WaitTransferComplete>("Timeout=30");
            other.Reply("CG:AG:CE\\ANagent2");
            Assert.Equal("Pulled Back", other.Outcome);
            Scripter timer = Session.Step<WaitTransferComplete>();
            timer.ExpireTimer();
            Assert.Equal("Timeout", timer.Outcome);
        }

        [Fact]
        public void ReQueue()
        {
            // With SendCallData=True, DT and MD follow the token, carrying CallData and MediaData.
            Scripter session = new Scripter { CallData = "a=1", MediaData = "m" }.Then<ReQueue>("GroupAddress=sales", "SendCallData=True");
            Assert.Equal("CG:AG:RQ\\TDtenant1\\CNcampaign1\\ANagent1\\GAsales\\TK" + session.LastToken + "\\DTa=1\\MDm", session.Sent());
            session.Reply("CG:AG:MV\\TKother");
            Assert.False(session.Finished);
            session.Reply("CG:AG:MV\\TK" + session.LastToken);
            Assert.Equal("Next", session.Outcome);

            // Without SendCallData only the token ends the message, even though CallData is set;
            // an error reply ends on Fail.
            Scripter plain = new Scripter { CallData = "a=1" }.Then<ReQueue>("GroupAddress=sales");
            Assert.Equal("CG:AG:RQ\\TDtenant1\\CNcampaign1\\ANagent1\\GAsales\\TK" + plain.LastToken, plain.Sent());
            plain.Reply("CG:AG:ER\\TK" + plain.LastToken);
            Assert.Equal("Fail", plain.Outcome);
        }

        [Fact]
        public void Agents()
        {
            // Login takes agent, campaign and extension from its NewAgent parameters rather than
            // the session, and ends with an empty PL after the token.
            Scripter login = Session.Step<AgentLogin>("NewAgent=bob", "NewAgentCampaign=c1", "NewAgentExtension=201");
            Assert.Equal("CG:AG:AL\\ANbob\\TDtenant1\\CNc1\\AE201\\TK" + login.LastToken + "\\PL", login.Sent());
            // A plain MV with no token is enough to move on here.
            login.Reply("CG:AG:MV");
            Assert.Equal("Next", login.Outcome);

            // Logout reads Identity and AgentCampaign; an error reply with the token ends on
            // Failed.
            Scripter logout = Session.Step<AgentLogout>("Identity=bob", "AgentCampaign=c1");
            Assert.Equal("CG:AG:LO\\ANbob\\TDtenant1\\CNc1\\TK" + logout.LastToken, logout.Sent());
            logout.Reply("CG:AG:ER\\TK" + logout.LastToken);
            Assert.Equal("Failed", logout.Outcome);

            // An error with another token does not end the login; the timer does, on Failed.
            Scripter timer = Session.Step<AgentLogin>("NewAgent=bob");
            timer.Reply("CG:AG:ER\\TKother");
            timer.ExpireTimer();
            Assert.Equal("Failed", timer.Outcome);
        }
    }
}
