/*
 * Asks to mute the recording of the current call and reports whether the request was granted.
 * BeginStep first ends with Fail on non-transfer calls that are not being recorded. Otherwise it
 * starts a 10-second timer, registers handlers for the mute reply and for error replies tied to a
 * fresh token, and sends CG:AG:RM with \RC\ON appended. Stop Mute Recording sends the same request
 * without \ON.
 */
using System;
using System.Text;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Fail", "Success")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Start Mute Recording")]
    [DesignerDescription("Mutes the agent and called party voice inputs when recording a call.")]
    [ConsumesMessages]
    public class StartMuteRecording : StepBase
    {
        public override void BeginStep()
        {
            string msgToken = System.Guid.NewGuid().ToString("N");

            // Only the exact text "false" combined with no active recording ends early. A transfer
            // ("true"), a missing field or any other value goes on to send the request.
            String isTransfer = GetFieldValue(DataFieldCategory.CallRecord, @"IsTransfer");
            if (isTransfer == "false" && !IsRecording())
            {
                // We were not recording this call, just skip this step.
                StepTrace("Detected not recording");
                EndStep("Fail");
                return;
            }
            StartTimer(10);

            MessageHandler["CG_AG_MK"] = delegate(SoftdialMessage msg)
            {
                // An ON flag of false means the mute was refused and ends with Fail before RS is
                // read. With ON set, RS "0" gives Success, "1" and "2" give Fail, and other values
                // are ignored.
                bool isOn = msg.GetBoolean("ON");

                if (!isOn)
                {
                    // Mute Request denied, no need to pass any other flags since v4 monitoring is not an option
                    EndStep("Fail");
                    return;
                }

                string replySubType = msg.GetString("RS");
                switch (replySubType)
                {
                    case "0":
                        EndStep("Success");
                        break;
                    case "1":
                        EndStep("Fail");
                        break;
                    case "2":
                        EndStep("Fail");
                        break;
                }
            };

            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                // Only error replies carrying this run's token end the step; other errors are
                // ignored.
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
                // \RC\ON is appended after the built fields. The \ON flag is what separates this
                // request from the one Stop Mute Recording sends.
                SendMessage(msg + "\\RC\\ON");
            }
            catch (Exception e)
            {
                // The failure is only reported; the step is not ended here.
                RaiseErrorNotification(string.Format("Error formatting Request Mute: {0}", e.Message));
            }
        }
    }
}
