using System;
using System.Text;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> PlayCapBase.<br/>
    ///	<b>Date Created:</b> 30/07/2007.<br/>
    ///	<b>Purpose:</b> Play Capture message.<br/>
    ///	<b>Procedure:</b> 
    ///	<b>Exceptions:</b> 
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [InternalAttribute()]
    public abstract class PlayCapBase : StepBase
    {
        #region Constants
        public const String OutcomeSuccess = "Success";
        public const String OutcomeTimeout = "Timeout";
        public const String OutcomeAborted = "Aborted";
        #endregion
        #region Attributes


		///	<attribute>
        ///	<term>DigitsLow</term>
        ///	<description>Minimum number of digits to capture. Can be the same value as DigitsHigh</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Digits Low"), DesignerDescription("Minimum number of digits to capture. Can be the same value as DigitsHigh")]
	    public string DigitsLow
	    {
		    set { this._DigitsLow = value; }
	    }

		///	<attribute>
        ///	<term>DigitsHigh</term>
        ///	<description>Maximum number of digits to capture. Can be the same value as DigitsLow.</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Digits High"), DesignerDescription("Maximum number of digits to capture. Can be the same value as DigitsLow.")]
	    public string DigitsHigh
	    {
		    set { this._DigitsHigh = value; }
	    }

		///	<attribute>
        ///	<term>ValidDigits</term>
        ///	<description>Valid digits in capture.</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Valid Digits"), DesignerDescription("Valid digits in capture.")]
	    public string ValidDigits
	    {
		    set { this._ValidDigits = value; }
	    }

		///	<attribute>
        ///	<term>TerminatingDigits</term>
        ///	<description>Set of digits any of which terminates capture.</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Terminating Digits"), DesignerDescription("Set of digits any of which terminates capture.")]
	    public string TerminatingDigits
	    {
		    set { this._TerminatingDigits = value; }
	    }

		///	<attribute>
        ///	<term>CaptureTimeout</term>
        ///	<description>The number of seconds after which capture is deemed to have finished.</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Capture Timeout"), DesignerDescription("The number of seconds after which capture is deemed to have finished.")]
	    public string CaptureTimeout
	    {
		    set { this._CaptureTimeout = value; }
	    }
        #region Outcomes

		///	<attribute>
        ///	<term>Digits</term>
        ///	<description>The captured digits.</description>
        ///	</attribute>
		[Optional, DesignerDisplayName("Digit Data"), DesignerDescription("The captured digits.")]
        public string DigitData
        {
            get { return _DigitData; }
        }

        #endregion
        #endregion

        private string _DigitsLow = string.Empty;
        private string _DigitsHigh = string.Empty;
        private string _ValidDigits = string.Empty;
        private string _TerminatingDigits = string.Empty;
        private string _CaptureTimeout = string.Empty;
        private string _DigitData = "";

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        protected void BeginStep(string param, string value)
        {
            if (IsConnected())
            {
                try
                {
                    // Every capture setting is sent even when empty, leaving it to the receiver to
                    // treat empty fields as defaults; the subclass adds its own play field last.
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PC");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    msg.Add("\\DL", _DigitsLow);
                    msg.Add("\\DH", _DigitsHigh);
                    msg.Add("\\VD", _ValidDigits);
                    msg.Add("\\CX", _CaptureTimeout);
                    msg.Add("\\ED", _TerminatingDigits);
                    msg.Add(param, value);
					//message handler
                    MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage msg2) { EndStep("Call Ended"); };
                    MessageHandler["CG_US_FC"] = FinishedCapture;
                    // Finished-capture replies can arrive under two message names, and both are
                    // decoded the same way.
                    MessageHandler["CG_AG_FC"] = FinishedCapture;
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    RaiseErrorNotification(String.Format("Error in PlayCapBase: {0}", e.Message));
                    EndStep("Fail");
                }
            }
            else
            {
                EndStep("Call Ended");
            }
        }

		///	<summary>
        ///	Decode finish capture messages
        ///	</summary>
		///	<param name="msg">The message</param>
        private void FinishedCapture(SoftdialMessage msg)
        {
            string status = msg.GetString("RS");
            string digits = msg.GetString("DZ");

            // Captured digits are logged only when sensitive logging is on; otherwise only their
            // length is logged, for example "(LEN:4)".
            string tracedDigits = Scripter.LogSensitiveData ? digits ?? "" : digits == null ? "(LEN:0)" : String.Format("(LEN:{0})", digits.Length);
            StepTrace(String.Format("Status: {0}  Digit(s): {1}", status, tracedDigits));
            _DigitData = digits;

            // If a designer-defined return value matches the digits exactly, the step ends on that
            // value, which takes priority over the status code; this is why the subclasses declare
            // runtime return codes.
            bool returnFlag = ReturnValues.Exists(delegate(IReturnValue v) { return v.Value == digits; });
            if (returnFlag) // if there's a return value to match
            {
                EndStep(digits);
                return;
            }

            // RS 0, 1 and 2 map to Success, Timeout and Aborted; any other or missing status ends
            // the step with Fail.
            switch (status)
            {
                case "0":
                    EndStep(OutcomeSuccess);
                    break;
                case "1":
                    EndStep(OutcomeTimeout);
                    break;
                case "2":
                    EndStep(OutcomeAborted);
                    break;
                default:
                    EndStep("Fail");
                    break;
            }
        }
    }
}
