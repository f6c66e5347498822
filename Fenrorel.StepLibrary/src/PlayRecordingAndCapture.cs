using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> PlayRecordingAndCapture.<br/>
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
    [Step, ReturnCodesAttribute(new String[] { "Success", "Timeout", "Aborted", "Call Ended", "Fail" }), RuntimeReturnCodes, DesignerPaletteCategory("Call Control"), DesignerDisplayName("Play Recording and Capture"), DesignerDescription("Plays a recording and captures any digits entered by the user while the message is playing."), ConsumesMessages()]
    public class PlayRecordingAndCapture : PlayCapBase
    {
        #region Attributes
        private string _SymbolicName;

		///	<attribute>
        ///	<term>SymbolicName</term>
        ///	<description>The mapped name of a Sound Resource, as set up in the Name Space. Typically points to a .wav file.</description>
        ///	</attribute>
		[DesignerSoundResource, DesignerDisplayName("Sound Resource Name"), DesignerDescription("The mapped name of a Sound Resource, as set up in the Name Space. Typically points to a .wav file.")]
	    public string SymbolicName
	    {
		    set { this._SymbolicName = value; }
	    }

        #endregion


        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            // Starts a 120 second timer before playback.
            StartTimer(120);
            StepTrace(String.Format("Playing Message: {0}", _SymbolicName));
            // SN carries the symbolic sound name, which is resolved through the name space.
            BeginStep("\\SN", _SymbolicName);
        }
    }
}
