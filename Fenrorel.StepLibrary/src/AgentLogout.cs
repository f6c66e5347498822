/*
 * Logs an agent out by sending a CG:AG:LO request with the agent name, tenant, campaign and a
 * per-run token, in the same pattern as the login step. Handlers are registered before sending. A
 * CG_AG_ER error carrying this run's token, an exception while building or sending, or the
 * ten-second timer ends the step Failed. A CG_AG_MV message ends it Next.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodesAttribute(new string[] {"Failed", "Next"})]
	[DesignerPaletteCategoryAttribute("Agent Control")]
	[DesignerDisplayNameAttribute("Agent Logout")]
	[DesignerDescriptionAttribute("Logout an agent through scripter")]
	[ConsumesMessages]
	public class AgentLogout : StepBase
	{
		// Identity and AgentCampaign write into these; unset values stay null when added to the
		// message.
		private string _NewAgent;
		private string _NewAgentCampaign;

		[DesignerDisplayNameAttribute("Agent Name")]
		[DesignerDescriptionAttribute("New Agent Name.")]
		public string Identity
		{
			set { _NewAgent = value; }
		}

		[DesignerDisplayNameAttribute("Campaign")]
		[DesignerDescriptionAttribute("Campaign")]
		public string AgentCampaign
		{
			set { _NewAgentCampaign = value; }
		}

		public override void BeginStep()
		{
			// Lets the error handler ignore CG_AG_ER messages whose token belongs to another
			// request.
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
			
			MessageHandler["CG_AG_MV"] = msg => 
			{ 
				EndStep("Next");
			};

			try
			{ 
				SoftdialMessageBuilder msgLO = new SoftdialMessageBuilder("CG:AG:LO");

				msgLO.Add("\\AN", _NewAgent);
				msgLO.Add("\\TD", TenantDescriptor);
				msgLO.Add("\\CN", _NewAgentCampaign);
				msgLO.Add("\\TK", msgToken);
			
				SendMessage(msgLO);
			}
			catch(Exception ex)
			{
				RaiseErrorNotification(string.Format("Exception formatting LO message: {0}", ex.Message));
				EndStep("Failed");	
			}

		}
        
		public override void TimerExpired()
		{
			EndStep("Failed");
		}
	}
}
