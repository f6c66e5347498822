/*
 * Sends a CG:AG:BD body with an extra DD field, which carries an \AO agent outcome only when
 * AgentOutcome was set to a non-negative integer.
 */
using System;
using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodes("Next", "Failed"), ConsumesMessages]
	public class DontDial : SendSyncBase
	{
		/// <summary>
		/// -1 means no outcome is sent.
		/// </summary>
		private int _AgentOutcome = -1;
		
		[DesignerDisplayName("Agent Outcome"), DesignerDescription("Agent Outcome. You can leave this field blank if you do not want to update the record with Agent outcome"), Optional]
		public string AgentOutcome
		{
			set
			{
				try
				{
					_AgentOutcome = int.Parse(value);
				}
				catch (Exception)
				{
					// Any parse failure, including null, blank or non-numeric text, resets to -1,
					// so the field is silently omitted.
					_AgentOutcome = -1;
				}
			}
		}

		public override string GetMessageBody()
		{
			string AOString = string.Empty;
			// Zero is still sent. For example, "7" gives \DD\AO7, while "-3" parses but leaves \DD
			// empty.
			if (_AgentOutcome >= 0)
			{
				AOString = string.Format(@"\AO{0}", _AgentOutcome);
			}
			return string.Format(@"CG:AG:BD\AN{0}\CN{1}\TD{2}\DD{3}\UE",
				Identity,
				CampaignName,
				TenantDescriptor, AOString);
		}
	}
}
