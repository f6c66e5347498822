using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> PlayFileAndCapture.<br/>
    ///	<b>Date Created:</b> 30/07/2007.<br/>
    ///	<b>Purpose:</b> Play Capture message.<br/>
    ///	<b>Procedure:</b> 
    ///	<b>Exceptions:</b> 
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [Step, ReturnCodesAttribute(new String[] { "Success", "Timeout", "Aborted", "Call Ended", "Fail" }), RuntimeReturnCodes, DesignerPaletteCategory("Call Control"), DesignerDisplayName("Play File and Capture"), DesignerDescription("Plays a sould file and captures any digits entered by the user while the message is playing."), ConsumesMessages()]
    public class PlayFileAndCapture : PlayCapBase
    {
        #region Attributes
        private string _RecordingFile;

		///	<attribute>
        ///	<term>Recording File</term>
        ///	<description>The fully-qualified name of a sound file.</description>
        ///	</attribute>
		[DesignerDisplayName("Sound File Name"), DesignerDescription("The fully-qualified name of a sound file.")]
	    public string RecordingFile
	    {
		    protected get { return _RecordingFile==null ? "" : _RecordingFile; }
		    set { this._RecordingFile= value; }
	    }

        #endregion


        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            // Starts a 120 second timer before playback, the same as for recordings.
            StartTimer(120);
            StepTrace(String.Format("Playing File: {0}", RecordingFile));
            // Backslashes are turned into forward slashes, so a Windows path such as
            // C:\audio\a.wav is sent as C:/audio/a.wav; a null file name is sent as empty.
            BeginStep("\\RF", RecordingFile.Replace('\\', '/'));
        }
    }
}
