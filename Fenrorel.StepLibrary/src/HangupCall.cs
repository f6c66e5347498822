namespace Fenrorel.StepLibrary
{
    using System;
    using System.ComponentModel;
    using Fenrorel.Mdn.SDConnection;

    /// <summary>
    /// Hangup Call step
    /// </summary>
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Hangup Call")]
    [DesignerDescription("Hangs up on call in progress.")]
    [ConsumesMessages]
    public class HangupCall : StepBase
    {
        #region Runtime

        public override void BeginStep()
        {
            // Also hangs up during follow-up, not only while the call is connected.
            if (this.IsConnected() || this.IsInFollowUp())
            {
                // If the confirmation never arrives within 20 seconds, TimerExpired moves on to
                // Next anyway.
                StartTimer(20);

                // Register for the Message we are expecting and create a delegate to be invoked
                this.MessageHandler["CG_AG_CE"] = delegate (SoftdialMessage msg)
                {
                    this.EndStep("Next");
                };

                // Build and Send Message
                string msgBody = string.Format("CG:AG:SW\\AN{0}\\TD{1}", this.Identity, this.TenantDescriptor);
                
                if (!string.IsNullOrWhiteSpace(this.PlayMessage))
                {
                    // The trimmed value is stored back into the parameter, so whitespace is
                    // removed for any later read too.
                    this.PlayMessage = this.PlayMessage.Trim();

                    msgBody = msgBody + "\\PM" + this.PlayMessage;
                }

                try
                {
                    this.SendMessage(msgBody);
                }
                catch (Exception ex)
                {
                    // A send failure is only reported; the step still waits for the confirmation
                    // or the 20-second timer.
                    this.RaiseErrorNotification(string.Format("Error Hangup Call: {0}", ex.Message));
                }
            }
            else
            {
                // Nothing to Hangup - need to Next
                this.EndStep("Next");
            }
        }

        /// <summary>
        /// This method executes when the timer has expired for the step operation. We need to go to the next
        /// step if the expected message does not arrive.
        /// </summary>
        public override void TimerExpired()
        {
            this.EndStep("Next");
        }
        #endregion

        #region Parameters

        [Optional]
        [DesignerDescription(@"Play a sound at the end of the call. This parameter is alphanumeric 
            and may contain parameter data which is a symbolic name relating to the sound fragement.
            The symbolic name is validated against what is in the Namespace Editor in 
            C:\Softdial\SP\Dialer Database\Name Spaces\_config\Sound Resources.")]
        public string PlayMessage { private get; set; }

        #endregion

    }
}
