/*
 * Asks the dialer to take the held party off hold and ends the step from the RS code in the
 * CG_AG_HA reply. If no decisive reply comes before the timer fires, it ends with
 * Failed-telephony. The timer and handler are set up before the command is sent, so a fast reply
 * is still caught and a lost one still times out.
 */
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Call Transfer and Conferencing")]
    [DesignerDisplayName("Conference Release Hold")]
    [DesignerDescription("Takes the 3rd party or customer off of hold so that they can participate in the conference.")]
    [ReturnCodes("Failed-hook", "Failed-telephony", "Conference")]
    [ConsumesMessages]
    public class ConferenceReleaseHold : StepBase
    {
        public override void BeginStep()
        {
            StartTimer(10);
            MessageHandler["CG_AG_HA"] = (SoftdialMessage pMsg) =>
                                             {
                                                 string result = pMsg.GetString("RS");
                                                 // RS "0" is success, and "1" and "2" map to the two
                                                 // failure outcomes. Other codes are ignored, which
                                                 // leaves the timer to end the step as
                                                 // Failed-telephony.
                                                 switch (result)
                                                 {
                                                     case "0":
                                                         EndStep("Conference");
                                                         break;
                                                     case "1":
                                                         EndStep("Failed-hook");
                                                         break;
                                                     case "2":
                                                         EndStep("Failed-telephony");
                                                         break;
                                                 }
                                             };
            // The command carries this step's Identity in the AN field and CampaignName in the CN
            // field. Fields are separated by backslashes, and each doubled backslash in the
            // literal yields one.
            string cmd = string.Format("CG:AG:RH\\AN{0}\\CN{1}\\WH1", Identity, CampaignName);
            SendMessage(cmd);
        }

        public override void TimerExpired()
        {
            EndStep("Failed-telephony");
        }
    }
}
