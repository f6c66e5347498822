/*
 * Speaks a piece of text once on the call and waits for the playback status. It follows the Play
 * File and Play Recording pattern. When connected, it starts a timer of PlayTimeout plus 10
 * seconds, registers call-ended and play-status handlers and sends CG:AG:PM with the text in \SP.
 * Status RS 1 ends with Success and 2 with Fail. A call-ended message, or a call that is not
 * connected, ends with Call Ended.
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
    [DesignerDisplayName("Play TTS")]
    [DesignerDescription("Plays a text to speech message once.")]
    [ConsumesMessages]
    public class PlayTextToSpeech : StepBase
    {
        private string _SpeechText;
        /// <summary>
        /// Transcription of speech.
        /// </summary>
        [DesignerDisplayName("Speech Text")]
        [DesignerDescription("Text to send to the Text To Speech module.")]
        public string SpeechText
        {
            // Null reads as an empty string, so msg.Add and the trace get an empty string rather
            // than null.
            protected get
            {
                return _SpeechText != null ? _SpeechText : "";
            }
            set
            {
                _SpeechText = value;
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
            // The default "60" yields a 70-second timer in BeginStep. Any set value must parse as
            // an integer.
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
            if (IsConnected())
            {
                int playTimeout = int.Parse(PlayTimeout);
                StartTimer(playTimeout + 10);
                MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage msg) { EndStep("Call Ended"); };
                // RS values other than "1" and "2" are ignored and the step keeps waiting.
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
                StepTrace(string.Format("Playing Speech: {0}", SpeechText));
                try
                {
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PM");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    // The text is passed unchanged, with no conversion such as the slash
                    // replacement used for file paths.
                    msg.Add("\\SP", this.SpeechText);
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    // A build or send error is traced and ends the step with Fail.
                    StepTrace(string.Format("Error in Play Speech: {0}", e.Message));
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
