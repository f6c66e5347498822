/*
 * Sends a single focus message built with SoftdialMessageBuilder, carrying the tenant descriptor
 * and the identity, and then moves on without waiting for a reply. A build or send failure only
 * raises an error notification.
 */
namespace Fenrorel.StepLibrary
{
    using System;
    using Fenrorel.Mdn.SDConnection;
    using Fenrorel.Mdn.Extensions;

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Set Endpoint Focus")]
    [DesignerDescription("When working as part of the multimedia ACD, forces the endpoint focus to this session.")]
    [NonBlocking]
    public class SetEndpointFocus : StepBase
    {
        #region Runtime

        /// <summary>
        /// Sends the focus message and moves to the next step
        /// </summary>
        public override void BeginStep()
        {
            try
            {
                // build and send focus message
                SoftdialMessageBuilder message = new SoftdialMessageBuilder("CG:AG:FT");
                message.Add("\\TD", this.TenantDescriptor);
                message.Add("\\AN", this.Identity);

                this.SendMessage(message);
            }
            catch (Exception ex)
            {
                this.RaiseErrorNotification(string.Format("Exception on send FT: {0}", ex.Message));
            }

            // Reached after both success and failure, so this step always ends with "Next".
            this.EndStep("Next");
        }

        #endregion
    }
}
