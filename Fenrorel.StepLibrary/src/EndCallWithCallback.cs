/*
 * Builds the dial-engine command that ends a call, records an outcome and books a callback, as the
 * message body for the send step inherited from SendSyncBase. Each input comes in through a
 * write-only property, so only GetMessageBody reads the values. It turns five separate date and
 * time parts into an OLE automation date. It then adds that date to a CG:AG:TC message along with
 * the call data, identity, outcome, tenant, callback number, callback agent and media data. Any
 * input that cannot be parsed makes it return an empty string instead of a body.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.Mdn.Extensions;
using System.Globalization;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> EndCallWithCallback.<br/>
    ///	<b>Date Created:</b> 05/02/2008.<br/>
    ///	<b>Purpose:</b> Ends a call transaction, records the specified outcome and sets up a callback.<br/>
    ///	<b>Procedure:</b> 
    ///	<b>Exceptions:</b> 
	/// <b>Rulesets:</b><br/>
	/// <b>Input:</b> None.<br/>
	/// <b>Output:</b> None.
	/// </summary>
    [Step, ReturnCodesAttribute(new String[] { "Next", "Failed" }), DesignerPaletteCategory("Call Control"), DesignerDisplayName("End Call with Callback"), DesignerDescription("Ends a call transaction, records the specified outcome and sets up a callback."), ConsumesMessages()]
    public class EndCallWithCallback : SendSyncBase
    {
        // _AgentOutcome has no initialiser, so it stays null until AgentOutcome is set, and it is
        // passed to the \AO field as is.
        private string _AgentOutcome;
        [DesignerDisplayName("Agent Outcome Number"), DesignerDescription("The outcome to record, as specified in the Namespace.")]
        public string AgentOutcome
        {
            set { this._AgentOutcome = value; }
        }

        private string _callbackNumber = string.Empty;
        private string _callbackAgentId = string.Empty;

        [DesignerDisplayName("Callback Agent ID"), DesignerDescription("Use a specific agent ID, if you want this agent to handle the callback."), Optional]
        public string CallbackAgentId
        {
            set { _callbackAgentId = value; }
        }

        [DesignerDisplayName("Callback number"), DesignerDescription("If required, use a specific number for the callback."), Optional]
        public string CallbackNumber
        {
            set { _callbackNumber = value; }
        }

        // The callback date parts start empty, and an unset part makes int.Parse throw in
        // GetMessageBody, so all five must be set for a body to be built.
        private string _cbYear = string.Empty;
        private string _cbMonth = string.Empty;
        private string _cbDay = string.Empty;
        private string _cbHour = string.Empty;
        private string _cbMinute = string.Empty;

		[DesignerDisplayName("Callback Year"), DesignerDescription("Part of the date that the callback should occur.")]
        public string CallbackYear
        {
            set { _cbYear = value; }
        }

		[DesignerDisplayName("Callback Month"), DesignerDescription("Part of the date that the callback should occur.")]
        public string CallbackMonth
        {
            set { _cbMonth = value; }
        }

		[DesignerDisplayName("Callback Day"), DesignerDescription("Part of the date that the callback should occur.")]
        public string CallbackDay
        {
            set { _cbDay = value; }
        }

		[DesignerDisplayName("Callback Hour"), DesignerDescription("Part of the time that the callback should occur.")]
        public string CallbackHour
        {
            set { _cbHour = value; }
        }

		[DesignerDisplayName("Callback Minute"), DesignerDescription("Part of the minute that the callback should occur.")]
        public string CallbackMinute
        {
            set { _cbMinute = value; }
        }

		// Commitment and SuccessRating are optional. Each is parsed only when set, and a value
		// that fails to parse stops the whole message.
		[Optional]
        public string Commitment
        {
            private get;
            set;
        }

		[Optional]
        public string SuccessRating
        {
            private get;
            set;
        }

		// PartialUpdate is compared with the exact, case-sensitive string "Yes". Any other value,
		// including "yes" or unset, sends the full CallData.
		[DesignerDisplayName("Partial Update"), DesignerDescription("Updates only campaign fields being modified during script execution, excluding non changed campaign fields")]
        [Optional, LegalValues("Yes", "No")]
        public string PartialUpdate
        {
            private get;
            set;
        }

		///	<summary>
        ///	construct the message to send 
        ///	we need to convert the individual callback date time parts to an ole date time, as the dial engine expects a double
        ///	</summary>
        public override string GetMessageBody()
        {
            double oleDt = 0;
            try
            {
                // Parts are parsed with the current culture and seconds are fixed at zero. For
                // example, 2008, 7, 1, 8, 45 gives 2008-07-01 08:45:00, whose OLE value has the
                // fraction 0.364583 for 08:45 (8.75 of 24 hours).
                DateTime callbackDt = new DateTime(
                  int.Parse(this._cbYear), int.Parse(this._cbMonth), int.Parse(this._cbDay), int.Parse(this._cbHour), int.Parse(this._cbMinute), 0);
                oleDt = callbackDt.ToOADate();
                StepTrace(String.Format("Agent Outcome: {0}, CB DateTime: {1} / {2}, CB Agent Id : {3}, CB Number : {4}", 
                    _AgentOutcome, callbackDt, oleDt, _callbackAgentId, _callbackNumber
                    ));
            }
            catch (Exception e1)
            {
                // Both a non-numeric part (FormatException) and an impossible date such as month
                // 13 (ArgumentOutOfRangeException) end here: the message becomes FailureReason and
                // no body is built.
                FailureReason = e1.Message;
                return string.Empty;
            }

			//do dial engine command formatting
            SoftdialMessageBuilder smb = new SoftdialMessageBuilder("CG:AG:TC", 200000);
            if (PartialUpdate == "Yes")
            {
                smb.Add("\\DT", UpdatedCallData);
            }
            else
            {
                smb.Add("\\DT", CallData);
            }
            smb.Add("\\AN", Identity);
            smb.Add("\\AO", _AgentOutcome);
            smb.Add("\\TD", TenantDescriptor);
            // BT is written with the invariant culture so its decimal separator is a dot whatever
            // the machine's culture.
            smb.Add("\\BT", oleDt.ToString(CultureInfo.InvariantCulture));
            smb.Add("\\BN", _callbackNumber);
            smb.Add("\\BA", _callbackAgentId);
            smb.Add("\\MD", MediaData);

			//commitment param
            if (!Commitment.IsNullOrEmpty())
            {
                double c;
                // Unlike BT, Commitment is parsed with the current culture. A failure here only
                // traces and returns empty, and FailureReason is not set, unlike a bad callback
                // date.
                if (double.TryParse(Commitment, out c))
                {
                    smb.Add("\\CO", c);
                }
                else
                {
                    StepTrace("Error parsing CO param");
                    return string.Empty;
                }
            }
			//sucess rating param
            if (!SuccessRating.IsNullOrEmpty())
            {
                Int32 i;
                // SuccessRating must be a whole number in Int32 range, so "3.5" or an overflowing
                // value fails TryParse and ends with an empty body.
                if (Int32.TryParse(SuccessRating, out i))
                {
                    smb.Add("\\SR", i);
                }
                else
                {
                    StepTrace("Error parsing SR param");
                    return string.Empty;
                }
            }
            return smb.ToString();
        }
    }
}
