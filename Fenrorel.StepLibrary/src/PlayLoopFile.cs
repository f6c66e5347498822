/*
 * Starts looped playback of a sound file given by path and continues at once. BeginStep sends a
 * CG:AG:PL request with the path in \RF, with slashes turned forward, and ends with Next. An
 * exception while building or sending ends with Fail instead, and a disconnected call ends with
 * Call Ended. It differs from Play Loop in sending a path rather than a symbolic name and in
 * failing on an exception.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Next", "Call Ended","Fail")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Play Loop File")]
    [DesignerDescription("Repeatedly plays a sound file until hangup.")]
    [ConsumesMessages]
    public class PlayLoopFile : StepBase
    {
        private string _RecordingFile;
        /// <summary>
        /// Sound to play.
        /// </summary>
        [DesignerSoundResource]
        [DesignerDisplayName("Sound File Name")]
        [DesignerDescription("The fully-qualified name of a sound file.")]
        public string RecordingFile
        {
            // Null becomes empty, so the Replace call in BeginStep works on an unset property.
            protected get
            {
                return _RecordingFile != null ? _RecordingFile : "";
            }
            set
            {
                _RecordingFile = value;
            }
        }

        public override void BeginStep()
        {
            if (IsConnected())
            {
                try
                {
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PL");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    // For example, music\hold.wav is sent as music/hold.wav.
                    msg.Add("\\RF", RecordingFile.Replace('\\','/'));
                    MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage m) { EndStep("Call Ended"); };
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    RaiseErrorNotification(string.Format("Error in PlayLoop: {0}", e.Message));
                    EndStep("Fail");
                    // Returns so that the EndStep("Next") below does not run after a failure.
                    return;
                }
                EndStep("Next");
            }
            else
            {
                EndStep("Call Ended");
            }
        }

    }
}
