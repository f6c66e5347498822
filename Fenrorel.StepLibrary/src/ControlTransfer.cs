/*
 * Drives supervised transfers and conferences by sending CG:AG:TA requests and reading the RS code
 * of CG_AG_TA replies. PushTransfer, PullTransfer and PreconferenceAdd3rdParty each send one
 * request whose RS field selects the action: "1" push, "0" pull, "4" remove from hold. Each
 * registers its handlers first, then ends on a reply, a token-matching CG_AG_ER error, a send
 * exception or a ten-second timeout. The same reply code maps to different exits in each class, so
 * each switch must be read on its own. WaitTransferComplete sends nothing and only listens, with a
 * configurable timeout. Identity, CampaignName and TenantDescriptor are inherited from StepBase.
 */
using System;
using System.Linq;
using System.Text;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    [ReturnCodesAttribute(new string[] { "Drop", "Success", "No Push" })]
    [DesignerPaletteCategoryAttribute("Call Transfer and Conferencing")]
    [DesignerDisplayNameAttribute("Push Transfer")]                             // Display name in IDE
    [DesignerDescriptionAttribute("Push call to other party on a Supervised Transfer.")]
    [UsageDocumentationAttribute("When in the conference phase of a supervised transfer, an agent that is party " +
        "to the transfer may either retrieve the transfer, removing the other agent from the conference, or may " +
        "push the transfer to the other agent, dropping out of the conference him/herself.")]
    [ConsumesMessages]
    public class PushTransfer : StepBase
    {
        // Added as the SI field even when left unset, in which case the value is null.
        [DesignerDisplayNameAttribute("Session ID")]
        [DesignerDescriptionAttribute("Optionally specify a unique session identity for this call. The session identity is " +
            "an alternate form of reference for the call.")]
        [UsageDocumentationAttribute("By default the transfer push refers to the media session associated with the agent endpoint. " +
        "Generally this should not be used and exists for the purposes of some IVR scripting activities.")]
        [OptionalAttribute]
        public string SessionID { get; set; }

        public override void BeginStep()
        {
            // Tags the request so that the error handler reacts only to CG_AG_ER messages carrying
            // this token.
            string msgToken = Guid.NewGuid().ToString("N");	/// create this message's token

            StartTimer(10);

            MessageHandler["CG_AG_ER"] = msg =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                {
                    StepTrace(msg.Message);
                    EndStep("No Push");
                }
            };

            // For a push, RS "1" is Success, "0" is No Push and "2" is Drop; any other RS value is
            // ignored and the step keeps waiting.
            MessageHandler["CG_AG_TA"] = msg =>
            {
                switch (msg.GetString("RS"))
                {
                    case "0":
                        /// An Attempt to push the transfer to me - has failed
                        EndStep("No Push");
                        break;
                    case "1":
                        /// Successful outbound transfer
                        EndStep("Success");
                        break;
                    case "2":
                        /// The other leg has dropped
                        EndStep("Drop");
                        break;
                }
            };

            try
            {
                SoftdialMessageBuilder msgTA = new SoftdialMessageBuilder("CG:AG:TA");

                // The RS field carries the requested mode outbound and is read back from the reply
                // as the result code.
                string tamodetext = "1" /* push control */;

                msgTA.Add("\\SI", SessionID);
                msgTA.Add("\\AN", Identity);
                msgTA.Add("\\TD", TenantDescriptor);
                msgTA.Add("\\CN", CampaignName);
                msgTA.Add("\\RS", tamodetext);
                msgTA.Add("\\TK", msgToken);

                SendMessage(msgTA);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(String.Format("Exception formatting TA message: {0}", ex.Message));
                EndStep("No Push");
            }
        }

        // With no decisive reply within ten seconds the push is treated as not having happened,
        // the same exit as errors and exceptions.
        public override void TimerExpired()
        {
            EndStep("No Push");
        }
    }

    /// <summary>
    /// Reply codes here are the reverse of PushTransfer's: RS "0" means the pull succeeded and "1"
    /// that it failed, while "2" is still Drop.
    /// </summary>
    [ReturnCodesAttribute(new string[] { "Drop", "Success", "No Pull" })]
    [DesignerPaletteCategoryAttribute("Call Transfer and Conferencing")]
    [DesignerDisplayNameAttribute("Pull Transfer")]                             // Display name in IDE
    [DesignerDescriptionAttribute("Pull call to me on a Supervised Transfer.")]
    [ConsumesMessages]
    public class PullTransfer : StepBase
    {
        [DesignerDisplayNameAttribute("Session ID")]
        [DesignerDescriptionAttribute("Optionally specify a unique session identity for this call. If none is specified a unique " +
            "one will be generated.\r\nIf a value is given and it is longer than 80 characters, it will be truncated to " +
            "80 characters and passed as the output.")]
        [OptionalAttribute]
        public string SessionID { get; set; }

        public override void BeginStep()
        {
            string msgToken = Guid.NewGuid().ToString("N");	/// create this message's token

            StartTimer(10);

            MessageHandler["CG_AG_ER"] = msg =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                {
                    StepTrace(msg.Message);
                    EndStep("No Pull");
                }
            };

            // As with the push handler, RS values other than 0, 1 and 2 leave the step waiting.
            MessageHandler["CG_AG_TA"] = msg =>
            {
                switch (msg.GetString("RS"))
                {
                    case "0":
                        /// Successfully pulled the call back
                        EndStep("Success");
                        break;
                    case "1":
                        /// An attempt to pull the call has failed, 
                        EndStep("No Pull");
                        break;
                    case "2":
                        /// The party other than me has dropped 
                        EndStep("Drop");
                        break;
                }
            };

            try
            {
                SoftdialMessageBuilder msgTA = new SoftdialMessageBuilder("CG:AG:TA");

                // Mode "0" asks for the call to be pulled back to this agent.
                string tamodetext = "0" /* pull control */;

                msgTA.Add("\\SI", SessionID);
                msgTA.Add("\\AN", Identity);
                msgTA.Add("\\TD", TenantDescriptor);
                msgTA.Add("\\CN", CampaignName);
                msgTA.Add("\\RS", tamodetext);
                msgTA.Add("\\TK", msgToken);

                SendMessage(msgTA);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(String.Format("Exception formatting TA message: {0}", ex.Message));
                EndStep("No Pull");
            }
        }

        // Timeout, token-matching errors and send exceptions all share the No Pull exit.
        public override void TimerExpired()
        {
            EndStep("No Pull");
        }
    }

    /// <summary>
    /// Waits for a transfer already under way to finish, without sending any request; the exit
    /// depends on which message arrives and what it carries.
    /// </summary>
    [ReturnCodesAttribute(new string[] { "Complete", "Pulled Back", "Timeout" })]
    [DesignerPaletteCategoryAttribute("Call Transfer and Conferencing")]
    [DesignerDisplayNameAttribute("Wait Transfer Completion")]                  // Display name in IDE
    [DesignerDescriptionAttribute("Wait for a supervised transfer or conference to complete")]
    [ConsumesMessages]
    public class WaitTransferComplete : StepBase
    {
        // Seconds to wait; 0 means unset and is replaced by 900 in BeginStep.
        int _Timeout;

        [OptionalAttribute]
        [DesignerDisplayNameAttribute("Wait Timeout")]
        [DesignerDescriptionAttribute("The maximum number of seconds to wait for the transfer to complete. This should be set to " +
            "longer than the longest expected time for the conference phase of a transfer to last.")]
        public string Timeout
        {
            // Convert.ToInt32 turns a null value into 0, which then falls back to the default, but
            // throws FormatException on non-numeric text such as "ten".
            set { _Timeout = Convert.ToInt32(value); }
        }

        public override void BeginStep()
        {
            string msgToken = Guid.NewGuid().ToString("N");	/// create this message's token

            // Example: Timeout left unset or set to "0" gives 900 seconds; "120" gives two
            // minutes. The replacement is stored in the field, so later runs of the same instance
            // also use 900.
            if (_Timeout == 0)
                _Timeout = 900; // 15 minutes

            StartTimer(_Timeout);

            // CG_AG_CE ends Complete when its AN field equals Identity by ordinal comparison and
            // Pulled Back otherwise; e.g. Identity "A1" with AN "A1" gives Complete, while AN "B2"
            // gives Pulled Back.
            MessageHandler["CG_AG_CE"] = msg =>
            {
                string sAN;
                msg.GetParam("AN", out sAN);
                if (sAN == Identity)
                {
                    EndStep("Complete");
                }
                else
                {
                    EndStep("Pulled Back");
                }
            };

            // In this listener RS "0" means Pulled Back while "1" and "2" both count as Complete;
            // other values are ignored.
            MessageHandler["CG_AG_TA"] = msg =>
            {
                switch (msg.GetString("RS"))
                {
                    case "0":   // Pull Back Success
                        EndStep("Pulled Back");
                        break;
                    case "1":   // I pulled the call back, success
                    case "2":   // party has dropped
                        EndStep("Complete");
                        break;
                }

            };
        }

        // Fires after _Timeout seconds if neither a CE nor a decisive TA message ended the step.
        public override void TimerExpired()
        {
            EndStep("Timeout");
        }
    }


    /// <summary>
    /// Sends mode "4" to take the third party off hold; its reply codes read like PullTransfer's,
    /// with "0" Success, "1" No Add and "2" Drop.
    /// </summary>
    [ReturnCodesAttribute(new string[] { "Drop", "Success", "No Add" })]
    [DesignerPaletteCategoryAttribute("Call Control")]
    [DesignerDisplayNameAttribute("Preconference Add 3rd Party")]                             // Display name in IDE
    [DesignerDescriptionAttribute("After a successful Supervised Conference request, bring the 3rd party back in to the conversation. \r\n" +
        "i.e. remove hold from the 3rd party, which changes the conversation to a 3 party conference.")]
    [ConsumesMessages]
    public class PreconferenceAdd3rdParty : StepBase
    {
        [DesignerDisplayNameAttribute("Session ID")]
        [DesignerDescriptionAttribute("Optionally specify a unique session identity for this call. If none is specified a unique " +
            "one will be generated.\r\nIf a value is given and it is longer than 80 characters, it will be truncated to " +
            "80 characters and passed as the output.")]
        [OptionalAttribute]
        public string SessionID { get; set; }

        public override void BeginStep()
        {
            string msgToken = Guid.NewGuid().ToString("N");	/// create this message's token

            StartTimer(10);

            MessageHandler["CG_AG_ER"] = msg =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
                {
                    StepTrace(msg.Message);
                    EndStep("No Add");
                }
            };

            // RS values other than 0, 1 and 2 are ignored, leaving the timer to end the step.
            MessageHandler["CG_AG_TA"] = msg =>
            {
                switch (msg.GetString("RS"))
                {
                    case "0":
                        /// Successful execution of transfer
                        EndStep("Success");
                        break;
                    case "1":
                        /// An attempt to execute the type of transfer has failed
                        EndStep("No Add");
                        break;
                    case "2":
                        /// The other endpoint has dropped the call
                        EndStep("Drop");
                        break;
                }
            };

            try
            {
                SoftdialMessageBuilder msgTA = new SoftdialMessageBuilder("CG:AG:TA");

                string tamodetext = "4" /* remove from hold */;

                msgTA.Add("\\SI", SessionID);
                msgTA.Add("\\AN", Identity);
                msgTA.Add("\\TD", TenantDescriptor);
                msgTA.Add("\\CN", CampaignName);
                msgTA.Add("\\RS", tamodetext);
                msgTA.Add("\\TK", msgToken);

                SendMessage(msgTA);
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(String.Format("Exception formatting TA message: {0}", ex.Message));
                EndStep("No Add");
            }
        }

        // Timeout, token-matching errors and send exceptions all end No Add.
        public override void TimerExpired()
        {
            EndStep("No Add");
        }
    }
}
