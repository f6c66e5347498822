/*
 * Asks the scripter client to run a shell command, either at once or when the next screen shows.
 * The When setting is reduced to a flag and passed, with the file name, parameters and this step,
 * to Scripter.ClientShellExecute. The step then ends Next without checking any result.
 */
using System;
using Fenrorel.StepLibrary;

namespace Fenrorel.StepLibrary
{
	[ReturnCodesAttribute(new string[] {"Next"})]
	[DesignerDisplayNameAttribute("Client Shell Execute")]
	[DesignerDescriptionAttribute("Executes a shell command on the scripter client process. NOTE: Must be used for stand-alone clients.")]
	public class ClientShellExecute : StepBase
	{
		private string fileName = string.Empty;
		[DesignerDisplayNameAttribute("File Name")]
		[DesignerDescriptionAttribute("The file name to execute from the Scripter client application.")]
		public string FileName 
		{
			private get { return this.fileName; } 
			set { this.fileName = value; }
		}

		private string parameters = string.Empty;
		[DesignerDisplayNameAttribute("Parameters")]
		[DesignerDescriptionAttribute("Optional parameters to execute along with the File Name.")]
		[OptionalAttribute]
		public string Parameters 
		{
			private get { return this.parameters; } 
			set { this.parameters = value; }
		}

		
		private string when = string.Empty;
		[DesignerDisplayNameAttribute("When")]
		[DesignerDescriptionAttribute("Specifies when to execute the command. Use Now to execute the command immediately. Use NextScreen to execute the command when the next screen is shown.")]
		[LegalValuesAttribute(new string[] {"Now", "NextScreen"})]
		public string When 
		{
			private get { return this.when; } 
			set { this.when = value; }
		}
			
		public override void BeginStep()
		{
			// String.Compare is case-sensitive, so only "Now" gives true; "now", the empty default
			// and "NextScreen" all give false and are treated alike.
			bool now = String.Compare(When, "Now") == 0;
			Scripter.ClientShellExecute(this, FileName, Parameters, now);

			EndStep("Next");
		}		
	}
}
