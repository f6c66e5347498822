/*
 * Logs an agent in by sending a CG:AG:AL request built from the designer-set values, then waits
 * for the reply that decides the exit. BeginStep makes a fresh token, starts a ten-second timer
 * and registers the reply handlers before the request goes out. The step ends Failed on a CG_AG_ER
 * error carrying this run's token, on an exception while building or sending, or on timeout. It
 * ends Next on a CG_AG_MV message.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodesAttribute(new string[] {"Failed", "Next"})]
	[DesignerPaletteCategoryAttribute("Agent Control")]
	[DesignerDisplayNameAttribute("Agent Login")]
	[DesignerDescriptionAttribute("Login an agent through scripter")]
	[ConsumesMessages]
	public class AgentLogin : StepBase
	{
		// Backing fields for the write-only designer properties; any left unset stay null and are
		// passed to msgAL.Add as null.
		private string _NewAgent;
		private string _NewAgentDC;
		private string _NewAgentExtension;
		private string _NewAgentCampaign;

		[DesignerDisplayNameAttribute("Agent Name")]
		[DesignerDescriptionAttribute("New Agent Name.")]
		public string NewAgent
		{
			set { _NewAgent = value; }
		}

		[DesignerDisplayNameAttribute("Agent Description")]
		[DesignerDescriptionAttribute("Agent Description")]
		public string NewAgentDC
		{
			set { _NewAgentDC = value; }
		}

		[DesignerDisplayNameAttribute("Agent Extension")]
		[DesignerDescriptionAttribute("Agent Extension")]
		public string NewAgentExtension
		{
			set { _NewAgentExtension = value; }
		}

		[DesignerDisplayNameAttribute("Campaign")]
		[DesignerDescriptionAttribute("Campaign")]
		public string NewAgentCampaign
		{
			set { _NewAgentCampaign = value; }
		}
		
		public override void BeginStep()
		{
            StepTrace("Fenrorel.StepLibrary.AgentLogin.BeginStep() Debugger.Break()");

			// The 32-hex-digit token travels in the TK field, so the error handler can tell this
			// request's failure from errors for other requests.
			string msgToken = Guid.NewGuid().ToString("N");	/// create this message's token
        
			StartTimer(10);

			MessageHandler["CG_AG_ER"] = msg => 
			{ 
				if (LibraryUtility.MatchesErrorMessageToken(msg, msgToken))
				{
					StepTrace(msg.Message);
					EndStep("Failed");
				} 
			};
			
			// Ends Next on any CG_AG_MV message, without looking at its contents.
			MessageHandler["CG_AG_MV"] = msg => 
			{ 
				EndStep("Next");
			};

			try
			{ 	
				SoftdialMessageBuilder msgAL = new SoftdialMessageBuilder("CG:AG:AL");

				// Sent as the PL field and always true in this step.
				bool logoffAndLogin = true;

				msgAL.Add("\\AN", _NewAgent);
				msgAL.Add("\\AD", _NewAgentDC);
				msgAL.Add("\\TD", TenantDescriptor);
				msgAL.Add("\\CN", _NewAgentCampaign);
				msgAL.Add("\\AE", _NewAgentExtension);
				msgAL.Add("\\TK", msgToken);
				msgAL.Add("\\PL", logoffAndLogin); 
			
				SendMessage(msgAL);
			}
			catch(Exception ex)
			{
				RaiseErrorNotification(string.Format("Exception formatting AL message: {0}", ex.Message));
				EndStep("Failed");
			}
		}
        
		// Runs if neither handler has ended the step within ten seconds of BeginStep.
		public override void TimerExpired()
		{
			EndStep("Failed");
		}
	}
}
