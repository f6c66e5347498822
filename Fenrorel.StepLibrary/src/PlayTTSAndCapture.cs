using Fenrorel.Mdn;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// see Scripter API specification
    /// </summary>
    [ReturnCodes("Success", "Timeout", "Aborted", "Call Ended", "Fail")]
    [RuntimeReturnCodes]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Play TTS and Capture")]
    [DesignerDescription("Plays a text to speech message and captures any digits entered by the user while the message is playing.")]
    [ConsumesMessages]
    public class PlayTTSAndCapture : PlayCapBase
    {
        private string _SpeechText;
        /// <summary>
        /// Actual text to send to the Text To Speech module. If null, the SymbolicName is used instead
        /// </summary>
        [DesignerDisplayName("Speech Text")]
        [DesignerDescription("Text to send to the Text To Speech module. If no SpeechText is set, Scripter will attempt to play the Sound Resource specified by SymbolicName.")]
        public string SpeechText
        {
            set { _SpeechText = value; }
        }

        /// <summary>
        /// Only the text is sent. The base class sets the reply handlers, and 120 seconds is a
        /// fixed limit here with no timeout property.
        /// </summary>
        public override void BeginStep()
        {
            StartTimer(120);
            StepTrace(string.Format("Playing Speech: {0}", _SpeechText));

            // The "\\SP" field carries the speech text. A null _SpeechText reaches BeginStep
            // unchanged, because this class has no getter that replaces null with "".
            BeginStep("\\SP", _SpeechText);
        }
    }
}
