/*
 * Transfer and conference steps for the current call share one request path in TransferBase. Each
 * concrete step first registers its own handler for the CG_AG_TA reply, which maps the RS code to
 * an outcome. It then calls the protected BeginStep(bool, TransferType), which starts the timeout,
 * registers the token-checked error handler, and builds and sends one CG:AG:TR message. That
 * message carries the destination fields, the call and media data, and a conference flag chosen by
 * type. A matching error message, a send exception or the timer each end the step with No
 * Transfer. The blind flag changes only the timer length and the \BL field.
 */
using System;
using System.Linq;
using System.Text;

using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    #region Transfer

    /// <summary>
    /// Step base for both blind and conferenced Transfer
    /// </summary>
    [Internal]
    public abstract class TransferBase : StepBase
    {
        private string m_SecondAgent = null;
        private string m_Extension = null;
        private string m_GroupAddress = null;
        private string m_RingTimeout = null;
        private string m_ExternalAddress = null;
        private string _CallingLineIdentity;                // Replacement Calling Line ID. Must map to a valid address which terminates to your equipment.

        /// <summary>
        /// Replaced on each BeginStep. The error handler reads this property when a message
        /// arrives, so it always compares against the current run's token.
        /// </summary>
        protected String MsgToken { get; private set; }


        [Optional]
        [ExcludeProperties("Extension", "GroupAddress", "ExternalAddress")]
        [DesignerDisplayName("Second Agent")]
        [DesignerDescription("The destination agent.")]
        public string SecondAgent
        {
            // An unset destination reads as "" and is still sent. Each destination property lists
            // the other three in ExcludeProperties.
            protected get { return m_SecondAgent != null ? m_SecondAgent : ""; }
            set { m_SecondAgent = value; }
        }

        [Optional]
        [ExcludeProperties("SecondAgent", "GroupAddress", "ExternalAddress")]
        [DesignerDisplayName("Extension")]
        [DesignerDescription("The destination extension.")]
        public string Extension
        {
            protected get { return m_Extension != null ? m_Extension : ""; }
            set { m_Extension = value; }
        }

        [Optional]
        [ExcludeProperties("SecondAgent", "Extension", "ExternalAddress")]
        [DesignerDisplayName("Huntgroup Address")]
        [DesignerDescription("The destination hunt group address.")]
        public string GroupAddress
        {
            protected get { return m_GroupAddress != null ? m_GroupAddress : ""; }
            set { m_GroupAddress = value; }
        }

        [Optional]
        [DesignerDisplayName("Ring Timeout")]
        [DesignerDescription("The number of seconds after which the call will return 'failed'. If not set, defaults to 15 seconds.")]
        public string RingTimeout
        {
            // "15" is used when no value was ever set. BeginStep adds 10 or 130 to this value to
            // get the step timer.
            protected get { return m_RingTimeout != null ? m_RingTimeout : "15"; }
            // The value is normalised through int: " 20 " is stored as "20" and null as "0".
            // Non-numeric text throws at assignment rather than in BeginStep.
            set { m_RingTimeout = Convert.ToString(Convert.ToInt32(value)); }
        }

        [Optional]
        [ExcludeProperties("SecondAgent", "Extension", "GroupAddress")]
        [DesignerDisplayName("External Address")]
        [DesignerDescription("The telephone number of the third party")]
        public string ExternalAddress
        {
            protected get { return m_ExternalAddress != null ? m_ExternalAddress : ""; }
            set { m_ExternalAddress = value; }
        }

        /// <summary>
        /// Calling Line Identity
        /// </summary>
        [Optional]
        [DesignerDisplayName("Calling Line Identity")]
        [DesignerDescription("The CLI to be presented when this number is dialed. Any value passed here must be a valid address terminating to your equipment.")]
        public string CallingLineIdentity
        {
            protected get { return _CallingLineIdentity != null ? _CallingLineIdentity : ""; }
            set { _CallingLineIdentity = value; }
        }

        protected void BeginStep(bool pIsBlind, TransferType pType)
        {
            this.MsgToken = Guid.NewGuid().ToString("N");

            // The stored text is either the default or an int's ToString, so this parse cannot
            // fail.
            int ringTimeout = Int32.Parse(RingTimeout);

            if (pIsBlind)
            {
                // A blind transfer waits ringTimeout + 10, which is 25 for the default of 15.
                StartTimer(ringTimeout + 10);
            }
            else
            {
                // Non-blind steps wait ringTimeout + 130, which is 145 for the default of 15.
                StartTimer(ringTimeout + 130);
            }

            // Registered after the subclass's CG_AG_TA handler and before the send, so every reply
            // path is in place when the message leaves.
            MessageHandler["CG_AG_ER"] = (SoftdialMessage pMsg) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(pMsg, this.MsgToken))
                {
                    StepTrace(pMsg.Message);
                    EndStep("No Transfer");
                }
            };

            try
            {
                SoftdialMessageBuilder builder = new SoftdialMessageBuilder("CG:AG:TR", 200000);
                builder.Add("\\AN", Identity);
                builder.Add("\\TD", TenantDescriptor);
                builder.Add("\\RI", RingTimeout);
                // True for TransferCall and false for the other steps below.
                builder.Add("\\BL", pIsBlind);
                builder.Add("\\A2", SecondAgent);
                builder.Add("\\AE", Extension);
                builder.Add("\\GA", GroupAddress);
                builder.Add("\\EX", this.ExternalAddress);
                // All four destination fields and the CLI are sent even when they are empty.
                builder.Add("\\CL", this.CallingLineIdentity);
                builder.Add("\\TK", this.MsgToken);

                // TT_Transfer adds no flag, so a plain transfer differs from a conference only by
                // having none of \C3, \C4 and \C5.
                switch (pType)
                {
                    case TransferType.TT_Conference3:
                        builder.Add("\\C3", true);
                        break;

                    case TransferType.TT_Conference_Preconf:
                        builder.Add("\\C4", true);
                        break;

                    case TransferType.TT_Conference_Hold:
                        builder.Add("\\C5", true);
                        break;
                }

                // The call data and media data from StepBase travel with the request.
                builder.Add("\\DT", CallData);
                builder.Add("\\MD", MediaData);
                SendMessage(builder);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("Exception formatting transfer message {0}", ex.Message));
                // A build or send failure ends the step at once. An unrecognised or missing reply
                // instead waits for TimerExpired.
                EndStep("No Transfer");
            }
        }

        public override void TimerExpired()
        {
            // Ends the step with No Transfer when no reply and no matching error has ended it
            // within the timer.
            EndStep("No Transfer");
        }
    }

    /// <summary>
    /// Performs a single step transfer of the call to another agent or group
    /// </summary>
    [ReturnCodes("Drop", "Success", "No Transfer")]
    [DesignerPaletteCategory("Call Transfer and Conferencing")]
    [DesignerDisplayName("Transfer Call")]
    [DesignerDescription("Transfers a call to another agent or huntgroup.\r\n" +
                         "Either Second Agent, or Extension or Group Address should be specified.")]
    [ConsumesMessages]
    public class TransferCall : TransferBase
    {
        public override void BeginStep()
        {
            // Registered before the base BeginStep sends the request. RS "0" gives No Transfer,
            // "1" gives Success and "2" gives Drop. Any other code is ignored, and the timer then
            // ends the step with No Transfer.
            MessageHandler["CG_AG_TA"] = (SoftdialMessage pMsg) =>
            {
                string result = pMsg.GetString("RS");

                switch (result)
                {
                    case "0": EndStep("No Transfer"); return;
                    case "1": EndStep("Success"); return;
                    case "2": EndStep("Drop"); return;
                }
            };

            // Blind transfer: the timer is ringTimeout + 10 and no conference flag is sent.
            BeginStep(true, TransferType.TT_Transfer);
        }
    }

    [ReturnCodes("Drop", "No Transfer", "Conference")]
    [DesignerPaletteCategory("Call Transfer and Conferencing")]
    [DesignerDisplayName("Supervised Transfer")]
    [DesignerDescription("Transfers a call to another agent or huntgroup.\r\n" +
                         "Either Second Agent, or Extension or Group Address should be specified.")]
    [ConsumesMessages]
    public class SupervisedTransfer : TransferBase
    {
        public override void BeginStep()
        {
            // RS "1" is not mapped here, so like any unknown code it waits for the timer.
            MessageHandler["CG_AG_TA"] = (SoftdialMessage pMsg) =>
            {
                string result = pMsg.GetString("RS");

                switch (result)
                {
                    case "0": EndStep("No Transfer"); return;
                    case "2": EndStep("Drop"); return;
                    case "4": EndStep("Conference"); return;
                }
            };

            // Non-blind plain transfer: it uses the longer timer and sends no conference flag.
            BeginStep(false, TransferType.TT_Transfer);
        }
    }

    [ReturnCodes("Drop", "No Transfer", "Conference")]
    [DesignerPaletteCategory("Call Transfer and Conferencing")]
    [DesignerDisplayName("Conference")]
    [DesignerDescription("Makes a 3 party conference with the agent, customer and a third party which may be an agent, an external party or a member of a queue.\r\n" +
                         "Either Second Agent, or Extension or Group Address should be specified.")]
    [ConsumesMessages]
    public class Conference : TransferBase
    {
        public override void BeginStep()
        {
            MessageHandler["CG_AG_TA"] = (SoftdialMessage pMsg) =>
            {
                string result = pMsg.GetString("RS");

                switch (result)
                {
                    case "0": EndStep("No Transfer"); return;
                    case "2": EndStep("Drop"); return;
                    case "4": EndStep("Conference"); return;
                }
            };

            // Sends \C3 with the request.
            BeginStep(false, TransferType.TT_Conference3);
        }
    }

    [ReturnCodes("Drop", "No Transfer", "Conference")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Conference from Preconference")]
    [DesignerDescription("Makes a 3 party conference with the agent, customer and a third party. Prior to the 3 party conference the agent and thrid party have a preconference\r\n" +
                         "Either Second Agent, or Extension or Group Address should be specified.")]
    [ConsumesMessages]
    public class ConferenceWithPreconf : TransferBase
    {
        public override void BeginStep()
        {
            MessageHandler["CG_AG_TA"] = (SoftdialMessage pMsg) =>
            {
                string result = pMsg.GetString("RS");

                switch (result)
                {
                    case "0": EndStep("No Transfer"); return;
                    case "2": EndStep("Drop"); return;
                    case "4": EndStep("Conference"); return;
                }
            };

            // Sends \C4 instead of \C3; the reply mapping is the same as for Conference.
            BeginStep(false, TransferType.TT_Conference_Preconf);
        }
    }
    #endregion  // Transfer step
}
