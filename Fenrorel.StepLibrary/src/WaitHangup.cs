namespace Fenrorel.StepLibrary
{
    using Fenrorel.Mdn.SDConnection;

    /// <summary>
    /// Wait Hangup step - waits for confirmation from the dialer that the call in progress has ended
    /// </summary>
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Wait Hangup")]
    [DesignerDescription("Waits for confirmation from the dialer that the call in progress has ended before moving to the next step.")]
    [ConsumesMessages]
    public class WaitHangup : StepBase
    {
        #region Runtime

        public override void BeginStep()
        {
            if (this.IsConnected())
            {
                // Start a TimeOut Timer in this step
                // Start a message listening operation
                base.StartTimer(600);

                // Register for the Message we are expecting and create a delegate to be invoked
                base.MessageHandler["CG_AG_CE"] = (SoftdialMessage msg) => { this.EndStep("Next"); };
            }
            else
            {
                // Nothing to listen for - need to Next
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
    }
}
