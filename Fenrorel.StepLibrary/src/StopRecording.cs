/*
 * Stops a recording on the current call, identified by RecordingKey, and always continues with
 * Next. BeginStep starts a 10-second timer, registers an error handler matched by token and a
 * recording-ack handler, and sends CG:AG:RR with the key and token but no \ON and no file fields.
 * A matched error, any acknowledgement and the timer all end with Next, so this step never reports
 * failure.
 */
using System;
using System.Text;
using Fenrorel.Mdn;
using System.Threading;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Next")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Stop Recording")]
    [DesignerDescription("Stops recording this call.")]
    [ConsumesMessages]
    public class StopRecording : StepBase
    {
        // Thread safe because this is private and we only look at it and modify it during our single threaded callbacks 
        private string _recordingKey;
        [Optional]
        [DesignerDisplayName("Recording key")]
        [DesignerDescription("A unique key which identifies a particular recording within this session. Leave blank if you do not require multiple recordings per call session.")]
        public string RecordingKey
        {
            // Null reads as empty, so msg.Add gets an empty string rather than null.
            protected get
            {
                return _recordingKey != null ? _recordingKey : "";
            }
            set
            {
                _recordingKey = value;
            }
        }

        public override void BeginStep()
        {
            string msgToken = System.Guid.NewGuid().ToString("N");

            StartTimer(10);

            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                // A matching error is traced but still ends with Next, the only return code.
                if (LibraryUtility.MatchesErrorMessageToken(message, msgToken))
                {
                    StepTrace(message.Message);
                    EndStep("Next");
                }
            };

            MessageHandler["CG_AG_RA"] = delegate(SoftdialMessage msg)
                {
                    // Unlike Start Recording, the reply's KY is not compared with RecordingKey, so
                    // an acknowledgement for any key ends this step.
                    string key = msg.GetString("KY");

                    // Note in v4 there is no support for recording key, so 
                    // we will assume all recordings are with key.
                    if (key == null)
                    {
                        key = "";
                        StepTrace(string.Format("KY not supported: message {0}", msg.Message));
                    }

                    EndStep("Next");
                };

            try
            {
                SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:RR");
                msg.Add("\\AN", Identity);
                msg.Add("\\TD", TenantDescriptor);
                msg.Add("\\KY", RecordingKey);
                msg.Add("\\TK", msgToken);
                // Sent without \ON; Start Recording appends \ON to the same request type.
                SendMessage(msg);
            }
            catch (Exception e)
            {
                // The failure is only reported; the step is not ended here.
                RaiseErrorNotification(string.Format("Error Stop Recording: {0}", e.Message));
            }
        }

        /// <summary>
        /// Ten seconds without a reply still ends with Next.
        /// </summary>
        public override void TimerExpired()
        {
            EndStep("Next");
        }
    }
}
