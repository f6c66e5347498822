/*
 * Asks to lift the recording mute on the current call and continues with Next unless an error
 * reply for this request arrives. BeginStep starts a 10-second timer, registers handlers and sends
 * CG:AG:RM with \RC but no \ON. Any mute reply and the timer both end with Next; only a
 * token-matched error ends with Fail.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Fail", "Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Stop Mute Recording")]
    [DesignerDescription("Resumes the recording of this call.")]
    [ConsumesMessages]
    public class StopMuteRecording : StepBase
    {
        public override void BeginStep()
        {
            string msgToken = System.Guid.NewGuid().ToString("N");

            StartTimer(10);

            // The reply's contents are not read, so any CG_AG_MK message ends the step with Next.
            MessageHandler["CG_AG_MK"] = delegate(SoftdialMessage msg)
            {
                EndStep("Next");
            };

            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(message, msgToken))
                {
                    StepTrace(message.Message);
                    EndStep("Fail");
                }
            };
            try
            {
                SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:RM");
                msg.Add("\\AN", Identity);
                msg.Add("\\TD", TenantDescriptor);
                msg.Add("\\TK", msgToken);
                // \RC is sent without \ON; Start Mute Recording adds \ON to the same request.
                SendMessage(msg + "\\RC");
            }
            catch (Exception e)
            {
                RaiseErrorNotification(string.Format("Error formatting Request Mute: {0}", e.Message));
            }
        }

        /// <summary>
        /// No reply within 10 seconds still continues with Next rather than failing.
        /// </summary>
        public override void TimerExpired()
        {
            EndStep("Next");
        }
    }
}
