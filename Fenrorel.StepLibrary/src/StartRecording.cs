/*
 * Starts recording the current call, optionally to a given file and under a recording key.
 * BeginStep returns Success at once if that key is already recording on a non-transfer call.
 * Otherwise it starts a 10-second timer, converts the file path, registers an error handler
 * matched by token and a recording-ack handler filtered by key, and sends CG:AG:RR with \ON
 * appended. The reply's ON flag and RS code decide between Success and Fail.
 */
using System;
using System.Text;
using Fenrorel.Mdn;
using System.Diagnostics;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Fail", "Success")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Start Recording")]
    [DesignerDescription("Starts recording this call.")]
    [ConsumesMessages]
    public class StartRecording : StepBase
    {
        private string _FileName;
        [Optional]
        [DesignerDisplayName("File name")]
        [DesignerDescription("The full file path where the recording is to be stored.")]
        public string FileName
        {
            // Null reads as empty, so the IsNullOrEmpty check and msg.Add never get null.
            protected get
            {
                return _FileName != null ? _FileName : "";
            }
            set
            {
                _FileName = value;
            }
        }

        // Thread safe because this is private and we only look at it and modify it during our single threaded callbacks 
        private string _recordingKey;
        [Optional]
        [DesignerDisplayName("Recording key")]
        [DesignerDescription("A unique key which identifies a particular recording within this session. Leave blank if you do not require multiple recordings per call session.")]
        public string RecordingKey
        {
            // Null reads as empty, which is also the value compared with a reply's KY when no key
            // is set.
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
            String isTransfer = GetFieldValue(DataFieldCategory.CallRecord, @"IsTransfer");
            // The step is skipped only when IsTransfer is exactly "false" and IsRecording reports
            // this key as active. For example, a transfer call with an active recording still
            // sends a new request.
            if (isTransfer == "false" && IsRecording(RecordingKey))
            {
                // We already were recording this call, just skip this step.
                StepTrace("Detected already recording");
                EndStep("Success");
                return;
            }

            string msgToken = System.Guid.NewGuid().ToString("N");

            StartTimer(10);

            if (!String.IsNullOrEmpty(FileName))
            {
                // The converted path is written back through the setter; for example,
                // rec\call1.wav becomes rec/call1.wav before it is sent.
                FileName = FileName.Replace('\\', '/');
            }

            MessageHandler["CG_AG_ER"] = (SoftdialMessage message) =>
            {
                if (LibraryUtility.MatchesErrorMessageToken(message, msgToken))
                {
                    StepTrace(message.Message);
                    // Trace.WriteLine also writes to the System.Diagnostics trace listeners, in
                    // addition to the step trace.
                    Trace.WriteLine("error response" + message.Message);
                    EndStep("Fail");
                }
            };

            MessageHandler["CG_AG_RA"] = delegate(SoftdialMessage msg)
            {
                // A missing "KY" field is logged and the reply taken as this step's.
                string key = msg.GetString("KY");

                // Note in v4 there is no support for recording key, so 
                // we will assume all recordings are with key.
                if (key == null)
                {
                    key = "";
                    StepTrace(string.Format("KY not supported: message {0}", msg.Message));
                }
                else if (key != RecordingKey)
                {
                    // A reply for another recording in this session is not this step's.
                    return;
                }

                // A refused request (ON false) ends with Fail before RS is checked.
                bool isOn = msg.GetBoolean("ON");
                
                if (!isOn)
                {
                    // Recording request denied
                    Trace.WriteLine("error response" + msg.Message);
                    EndStep("Fail");
                    return;
                }
                
                string replySubType = msg.GetString("RS");
                // RS "0" and "1" both count as Success and "2" as Fail; any other value leaves the
                // step waiting.
                switch (replySubType)
                {
                    case "0":
                        EndStep("Success");
                        break;
                    case "1":
                        // element request
                        EndStep("Success");
                        break;
                    case "2":
                        EndStep("Fail");
                        break;
                }
            };

            try
            {
                SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:RR");
                msg.Add("\\AN", Identity);
                msg.Add("\\TD", TenantDescriptor);
                // The key string carries \MF0 ahead of \RF, so \MF0 precedes the file-name field
                // even when FileName is empty.
                msg.Add("\\MF0\\RF", FileName);
                msg.Add("\\KY", RecordingKey);
                msg.Add("\\TK", msgToken);
                // The trailing \ON marks this as a start request; Stop Recording sends the same
                // type without it.
                SendMessage(msg + "\\ON");
            }
            catch (Exception e)
            {
                // The failure is only reported; the step is not ended here.
                RaiseErrorNotification(string.Format("Error formatting Request Recording: {0}", e.Message));
            }
        }

    }
}
