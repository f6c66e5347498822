/*
 * Sends the same CG:AG:BD body as BeginDial, then ends with a result that depends on the call
 * event that arrives. CG_AG_CE gives Call Ended, CG_AG_AR gives Call Failed and CG_AG_AC gives
 * Call Connected, while both timeout and error give Failed.
 */
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodes("Failed"), ReturnCodes("Call Ended"), ReturnCodes("Call Failed"), ReturnCodes("Call Connected"), ConsumesMessages]
	public class BeginDialAndWait : SendBase
	{
		public override string GetMessageBody()
		{
			return string.Format(@"CG:AG:BD\AN{0}\CN{1}\TD{2}\UE",
				Identity,
				CampaignName,
				TenantDescriptor);
		}

		public override void RegisterMessageHandlers()
		{
			// The base handlers are kept and the three call-event handlers are added on top of
			// them.
			base.RegisterMessageHandlers();

			MessageHandler["CG_AG_CE"] = msg => EndStep("Call Ended");
			MessageHandler["CG_AG_AR"] = msg => EndStep("Call Failed");
			MessageHandler["CG_AG_AC"] = msg => EndStep("Call Connected");
		}

		public override string GetTimeoutResult()
		{
			return "Failed";
		}

		public override string GetErrorResult()
		{
			return "Failed";
		}
	}
}
