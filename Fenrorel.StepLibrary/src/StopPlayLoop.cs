/*
 * Stops a loop started by Play Loop or Play Loop File. It sends a CG:AG:PL request that carries
 * only the Identity and TenantDescriptor fields, with no sound name or file. The step ends with
 * Next right after sending, or with Fail if building or sending throws, and it sets no handlers or
 * timer.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Stop Play Loop")]
    [DesignerDescription("Stops playing a loop that was started with Play Loop.")]
    [ConsumesMessages]
    public class StopPlayLoop : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PL");
                msg.Add("\\AN", Identity);
                msg.Add("\\TD", TenantDescriptor);
                SendMessage(msg);
            }
            catch (Exception e)
            {
                RaiseErrorNotification(string.Format("Error in Stop Play Loop: {0}", e.Message));
                EndStep("Fail");
                return;
            }
            EndStep("Next");
        }

    }
}
