/*
 * Plays a named sound resource once and waits for the playback status. It follows the same flow as
 * Play File: check the connection, start a timer of PlayTimeout plus 10 seconds, register
 * call-ended and play-status handlers, then send CG:AG:PM. Here the sound is given as a symbolic
 * name in \SN rather than a file path, so no slash conversion is done. Status RS 1 ends with
 * Success, 2 with Fail, and a call-ended message with Call Ended.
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
    [DesignerDisplayName("Play Recording")]
    [DesignerDescription("Plays a recorded message once.")]
    [ConsumesMessages]
    public class PlayRecording : StepBase
    {
        private string _SymbolicName;
        /// <summary>
        /// Gets or sets the mapped name of a Sound Resource, as set up in the Name Space.
        /// Typically points to a .wav file.
        /// </summary>
        [DesignerSoundResource]
        [DesignerDisplayName("Sound Resource Name")]
        [DesignerDescription("The mapped name of a Sound Resource, as set up in the Name Space. Typically points to a .wav file.")]
        public string SymbolicName
        {
            // Null reads as an empty string, so msg.Add gets an empty string rather than null.
            protected get
            {
                return _SymbolicName != null ? _SymbolicName : "";
            }
            set
            {
                _SymbolicName = value;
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
            // Null falls back to "60". Any set value must be an integer string, because BeginStep
            // parses it with int.Parse.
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
                // For example, PlayTimeout "30" gives a 40-second timer, 10 seconds beyond the
                // playback time.
                StartTimer(playTimeout + 10);
                MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage msg) { EndStep("Call Ended"); };
                // RS values other than "1" and "2", or a missing RS, match no case, so the step
                // keeps waiting for another message.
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


                // The trace is written before the request is built, so the log shows the name even
                // when the send throws.
                StepTrace(string.Format("Playing Recording: {0}", SymbolicName));
                try
                {
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PM");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    msg.Add("\\SN", SymbolicName);
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    // A build or send error is traced and ends the step with Fail.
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
