/*
 * Waits for the Interval, given in seconds per the designer description, and then continues with
 * "Next". BeginStep only starts the base timer, and the step ends when TimerExpired fires. It ends
 * at once instead, after an error notification, if the interval text cannot be parsed or
 * StartTimer throws.
 */
namespace Fenrorel.StepLibrary
{
    using System;

    /// <summary>
    /// Pause Step
    /// </summary>
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Pause")]
    [DesignerDescription("Pauses the script and then continues.")]
    [NonBlocking]
    public class PauseStep : StepBase
    {
        #region Runtime

        /// <summary>
        /// Start the pause timer
        /// </summary>
        public override void BeginStep()
        {
            try
            {
                // Interval has no default, so if it was never set int.Parse receives null and
                // throws. An unparsable value such as "abc" fails the same way.
                base.StartTimer(int.Parse(this._Interval));
            }
            catch (Exception ex)
            {
                this.RaiseErrorNotification(string.Format("Error Pause: {0}", ex.Message));
                this.EndStep("Next");
            }
        }

        /// <summary>
        /// On timer expiry, go to Next
        /// </summary>
        public override void TimerExpired()
        {
            this.EndStep("Next");
        }

        #endregion

        #region Parameters

        private string _Interval;

        /// <summary>
        /// Pause timeout
        /// </summary>
        [DesignerDisplayName("Interval")]
        [DesignerDescription("The duration in seconds to pause.")]
        public string Interval
        {
            set { this._Interval = value; }
        }

        #endregion
    }
}
