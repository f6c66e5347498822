/*
 * Starts a conference-hold transfer through TransferBase and ends the step from the result code in
 * the CG_AG_TA reply. The handler is registered before the base call, so it is in place before
 * anything that call sends can be answered.
 */
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Call Transfer and Conferencing")]
    [DesignerDisplayName("Conference Hold")]
    [DesignerDescription("3 way conference which puts the primary call immediately on hold")]
    [ReturnCodes("Drop", "No Transfer", "Conference")]
    [ConsumesMessages]
    public class ConferenceHold : TransferBase
    {
        public override void BeginStep()
        {
            // RS values "0", "2" and "4" map to No Transfer, Drop and Conference. Any other value
            // matches no case, and this handler then leaves the step running.
            MessageHandler["CG_AG_TA"] = (SoftdialMessage pMsg) =>
                                             {
                                                 string result = pMsg.GetString("RS");
                                                 switch (result)
                                                 {
                                                     case "0":
                                                         EndStep("No Transfer");
                                                         break;
                                                     case "2":
                                                         EndStep("Drop");
                                                         break;
                                                    case "4":
                                                        EndStep("Conference");
                                                        break;
                                                }
                                             };
            // This calls the TransferBase overload that takes arguments, not this override. The
            // transfer type selects the conference-hold variant.
            BeginStep(false, TransferType.TT_Conference_Hold);
        }

    }
}
