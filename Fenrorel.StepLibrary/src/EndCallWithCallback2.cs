/*
 * Builds the same end-call-with-callback dial-engine command as the five-part variant, but takes
 * the callback moment as one date-time string. GetMessageBody parses that string into an OLE
 * automation date and adds identity, outcome, tenant, callback agent and number. It adds the
 * callback time and the call data only when they have values, followed by the optional commitment
 * and success rating. It traces the finished body, passed through CompressDTparam unless
 * sensitive-data logging is on, and returns an empty string when any input fails to parse.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.Mdn.Extensions;
using System.Globalization;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> EndCallWithCallback2.<br/>
    ///	<b>Date Created:</b> 05/02/2008.<br/>
    ///	<b>Purpose:</b> Ends a call transaction, records the specified outcome and sets up a callback.<br/>
    ///	<b>Procedure:</b> 
    ///	<b>Exceptions:</b> 
	/// <b>Rulesets:</b><br/>
	/// <b>Input:</b> None.<br/>
	/// <b>Output:</b> None.
	/// </summary>
    [Step, ReturnCodesAttribute(new String[] { "Next", "Failed" }), DesignerPaletteCategory("Call Control"), DesignerDisplayName("End Call with Callback (DateTime)"), DesignerDescription("Ends a call transaction, records the specified outcome and sets up a callback."), ConsumesMessages()]
    public class EndCallWithCallback2 : SendSyncBase
    {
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

        // CallBackTime is read with DateTime.Parse in the current culture, so the sortable pattern
        // such as 2008-07-01T08:45:00 works, and other forms that culture accepts are taken too.
        [DesignerDisplayName("Callback time"), DesignerDescription("Specify a callback time in 'sortable date/time pattern' format, e.g. 2008-07-01T08:45:00.")]
        public string CallBackTime
        {
            private get;
            set;
        }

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

		[DesignerDisplayName("Partial Update"), DesignerDescription("Updates only campaign fields being modified during script execution, excluding non changed campaign fields")]
        [Optional, LegalValues("Yes", "No")]
        public string PartialUpdate
        {
            private get;
            set;
        }

		///	<summary>
        ///	construct the message to send 
        ///	we need to convert the callback date time to an ole date time, as the dial engine expects a double
        ///	</summary>
        public override string GetMessageBody()
        {
            // oleDt needs no initial value because the catch always returns, so it is assigned
            // whenever the body is built.
            double oleDt;
            try
            {
                //sortable date time pattern conversion here
                DateTime callbackDt = DateTime.Parse(CallBackTime);
                oleDt = callbackDt.ToOADate();
                StepTrace(String.Format("Agent Outcome: {0}, CB DateTime: {1} / {2}, CB Agent Id : {3}, CB Number : {4}", 
                    _AgentOutcome, callbackDt, oleDt, _callbackAgentId, _callbackNumber
                    ));
            }
            catch (Exception e1)
            {
                // A null, empty or unreadable CallBackTime ends here. Unlike the five-part step,
                // the error is also raised as a notification besides being stored in
                // FailureReason.
                String error = String.Format("Error parsing CallbackTime: {0}", e1.Message);
                FailureReason = error;
                RaiseErrorNotification(error);
                return string.Empty;
            }

			//form message body
            SoftdialMessageBuilder smb = new SoftdialMessageBuilder("CG:AG:TC", 200000);
            smb.Add("\\AN", Identity);
            smb.Add("\\AO", _AgentOutcome);
            smb.Add("\\TD", TenantDescriptor);
            smb.Add("\\BA", _callbackAgentId);
            smb.Add("\\BN", _callbackNumber);
            // BT is left out when the OLE value is zero or negative, that is for times at or
            // before 1899-12-30 00:00, the OLE date origin.
            if (oleDt > 0)
            {
                smb.Add("\\BT", oleDt.ToString(CultureInfo.InvariantCulture));
            }

			//write call data
            if (PartialUpdate == "Yes")
            {
                // Empty call data is skipped rather than sent as an empty \DT field, and "Yes" is
                // matched case-sensitively.
                if (!string.IsNullOrEmpty(UpdatedCallData))
                {
                    smb.Add("\\DT", UpdatedCallData);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(CallData))
                {
                    smb.Add("\\DT", CallData);
                }
            }

			//commitment params
            if (!Commitment.IsNullOrEmpty())
            {
                double c;
                // Commitment is parsed with the current culture while BT uses the invariant one. A
                // failure traces and returns empty without setting FailureReason.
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

			//sucess rating paramm
            if (!SuccessRating.IsNullOrEmpty())
            {
                Int32 i;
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
            string res = smb.ToString();
            // The trace shows the full body only when LogSensitiveData is on, otherwise it goes
            // through CompressDTparam. The value returned is res unchanged either way.
            StepTrace(Scripter.LogSensitiveData ? res : res.CompressDTparam());
            return res;
        }
    }
}
