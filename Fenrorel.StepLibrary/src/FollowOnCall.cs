/*
 * Sends one CG:AG:MC message for PhoneNumber, tagged with this instance's transaction token, and
 * starts a short timer. A CG_AG_MV whose TK equals the token ends the step with Next. A CG_AG_ER
 * that matches the token ends it with Fail, and MV events with other tokens are only traced.
 * SessionID is made unique before sending and stays in the property as output.
 */
using System;
using System.Text;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[DesignerDisplayName("Follow On Call"), DesignerDescription("Make a call to a number"), ReturnCodes("Next", "Fail"),
	 DesignerPaletteCategory("Call Control"), ConsumesMessages]
	public class FollowOnCall : StepBase
	{
		
	    #region Editable properties
		
		[DesignerDisplayName("Number"), DesignerDescription("The destination phone number.")]
		public string PhoneNumber { private get; set; }
		[DesignerDisplayName("Session ID"), DesignerDescription("Optionally specify a unique session identity for this call. If none is specified a unique one will be generated.\r\nIf a value is given and it is longer than 80 characters, it will be truncated to 80 characters and passed as the output."), Optional]
		public string SessionID { get; set; }
		[DesignerDisplayName("Calling Line Identity"), DesignerDescription("The CLI to be presented when this number is dialed. Any value passed here must be a valid address terminating to your equipment."), Optional]
		public string CallingLineIdentity { private get; set; }

	    #endregion

	    #region Constructors

        public FollowOnCall()
        {
            PhoneNumber = "";
            // Generated once per instance as 32 hex digits without hyphens. Every BeginStep on the
            // same instance reuses it.
            TransactionID = Guid.NewGuid().ToString("N");
        }

	    #endregion

	    #region StepBase overrides

	    public override void BeginStep()
		{
			StartTimer(10); // This step should be fast
			// The handlers are registered before SendMessage so they are in place when a reply
			// comes back.
			MessageHandler["CG_AG_ER"] = msg =>
				{
					// error message - fail step
					if (LibraryUtility.MatchesErrorMessageToken(msg, TransactionID))
					{
						StepTrace(msg.Message);
						EndStep("Fail");
					}
				};
			MessageHandler["CG_AG_MV"] = msg =>
				{
					var token = msg.GetString("TK");

					// Messages of this type may carry other tokens; only an exact match ends this
					// step.
					if (token == TransactionID)
					{
						EndStep("Next");
					}
					else
					{
						StepTrace(string.Format("Extraneous Token event in FollowOnCall CG_AG_MV: {0}", token));
					}
				};
			try
			{
				// put a unique anchor tag at the beginning of the SessionId
			    var sessionId = SessionID;
				// Passed by ref so the helper can replace the user's value. The result is written
				// back to SessionID, where it serves as the step's output.
				LibraryUtility.MakeUniqueSessionId("FC", Identity, ref sessionId);
				SessionID = sessionId;
				var msgMC = new SoftdialMessageBuilder("CG:AG:MC");
				
				msgMC.Add(@"\AN",Identity);
				msgMC.Add(@"\CN",CampaignName);
				msgMC.Add(@"\TD",TenantDescriptor);
				msgMC.Add(@"\FC",true);
				msgMC.Add(@"\SI",SessionID);
				msgMC.Add(@"\TN",PhoneNumber);
				msgMC.Add(@"\TK",TransactionID);
				// CallingLineIdentity is optional and is added even when unset.
				msgMC.Add(@"\CL",CallingLineIdentity);

                SendMessage(msgMC);
			}
			catch(Exception e)
			{
				// A failure while building or sending raises an error notification as well as
				// ending the step with Fail.
				RaiseErrorNotification(string.Format("Error in FollowOnCall: {0}", e.Message));
				EndStep("Fail");
			}
		}

	    #endregion

	    #region Member Variables

	    private string TransactionID { get; set; }
        
        #endregion
	}
}
