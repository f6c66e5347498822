/*
 * Plays one sound file on the current call and waits for the playback status. BeginStep checks the
 * connection and starts a timer of PlayTimeout plus 10 seconds. It then registers handlers for
 * call-ended and play-status messages and sends a CG:AG:PM request naming the file with forward
 * slashes. A status RS of 1 ends with Success, 2 with Fail, and a call-ended message with Call
 * Ended.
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
    [ReturnCodes("Fail", "Success", "Call Ended")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Play File")]
    [DesignerDescription("Plays a recording file once.")]
    [ConsumesMessages]
    public class PlayFile : StepBase
    {
        private string _RecordingFile;
        /// <summary>
        /// Sound to play.
        /// </summary>
        [DesignerDisplayName("Sound File Name")]
        [DesignerDescription("The fully-qualified name of a sound file.")]
        public string RecordingFile
        {
            // Null reads as an empty string, so the Replace call in BeginStep never sees null.
            protected get
            {
                return _RecordingFile != null ? _RecordingFile : "";
            }
            set
            {
                _RecordingFile = value;
            }
        }

        private string _PlayTimeout;
        /// <summary>
        /// Gets or sets the number of seconds after which the playback is timed out.
        /// </summary>
        [Optional]
        [DesignerDisplayName("Playback timeout")]
        [DesignerDescription("The number of seconds after which the playback is timed out. Defaults to 60 seconds.")]
        public string PlayTimeout
        {
            // Null falls back to "60". A set value must parse as an int, or int.Parse in BeginStep
            // throws.
            protected get
            {
                return _PlayTimeout != null ? _PlayTimeout : "60";
            }
            set
            {
                _PlayTimeout = value;
            }
        }

        public override void BeginStep()
        {
            // Without a connection nothing is sent and the step ends with Call Ended.
            if (IsConnected())
            {
                int playTimeout = int.Parse(PlayTimeout);
                // Adds 10 seconds to the playback timeout; for example, the default "60" gives a
                // 70-second timer.
                StartTimer(playTimeout + 10);
                MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage msg) { EndStep("Call Ended"); };
                // The handlers are registered before the request is sent, so a quick reply already
                // has one. RS values other than "1" and "2" match no case and the step keeps
                // waiting.
                MessageHandler["CG_AG_PS"] = delegate(SoftdialMessage msg)
                {
                    string replySubType = msg.GetString("RS");
                    switch (replySubType)
                    {
                        case "1":
                            EndStep("Success");
                            break;
                        case "2":
                            EndStep("Fail");
                            break;
                    }
                };
                StepTrace(string.Format("Playing Recording: {0}", RecordingFile));
                try
                {
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PM");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    // Backslashes become forward slashes; for example, sounds\greeting.wav is sent
                    // as sounds/greeting.wav.
                    msg.Add("\\RF", this.RecordingFile.Replace('\\', '/'));
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    // A failure while building or sending the request is traced and ends the step
                    // with Fail.
                    StepTrace(string.Format("Error in Play Message: {0}", e.Message));
                    EndStep("Fail");
                }
            }
            else
            {
                EndStep("Call Ended");
            }
        }

    }
}
