/*
 * Starts looped playback of a named sound resource and moves on without waiting for a reply. When
 * the call is connected, BeginStep sends a CG:AG:PL request carrying the symbolic name in \SN and
 * then ends with Next. When it is not connected, the step ends with Call Ended. Stop Play Loop
 * sends the same message type with no sound field.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
/// <summary>
/// see Scripter API specification
/// </summary>
    [ReturnCodes("Next", "Call Ended")]
    [DesignerPaletteCategory("Call Control")]
    [DesignerDisplayName("Play Loop")]
    [DesignerDescription("Repeatedly plays a message until hangup.")]
    [ConsumesMessages]
    public class PlayLoop : StepBase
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

        public override void BeginStep()
        {
            if (IsConnected())
            {
                try
                {
                    SoftdialMessageBuilder msg = new SoftdialMessageBuilder("CG:AG:PL");
                    msg.Add("\\AN", Identity);
                    msg.Add("\\TD", TenantDescriptor);
                    msg.Add("\\SN", SymbolicName);
                    // Registered just before the request is sent.
                    MessageHandler["CG_AG_CE"] = delegate(SoftdialMessage m){EndStep("Call Ended");};
                    SendMessage(msg);
                }
                catch (Exception e)
                {
                    // The error is only reported here; the step still continues with Next below.
                    RaiseErrorNotification(string.Format("Error in PlayLoop: {0}", e.Message));
                }
                // Reached after a successful send and after a caught exception alike.
                EndStep("Next");

            }
            else
            {
                EndStep("Call Ended");
            }
        }

    }
}
