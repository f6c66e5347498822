/*
 * Supplies a CG:AG:BD message body formatted from Identity, CampaignName and TenantDescriptor,
 * with no step-specific fields added.
 */
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodes("Next", "Failed"), ConsumesMessages]
	public class BeginDial : SendSyncBase
	{
		public override string GetMessageBody()
		{
			// NO PARAMETERS to this message.
			return string.Format(@"CG:AG:BD\AN{0}\CN{1}\TD{2}\UE",
				Identity,
				CampaignName,
				TenantDescriptor);
		}
	}
}
