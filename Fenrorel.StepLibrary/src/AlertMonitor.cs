/*
 * Sends one CG:MA:NE alert carrying a message, severity, tenant and facility, and moves on without
 * waiting for any reply. The getters substitute defaults for values that were never set. The step
 * ends Next whether or not the send succeeded; a failure only raises an error notification.
 */
using System;
using Fenrorel.Mdn;
using Fenrorel.Mdn.SDConnection;
using Fenrorel.StepLibrary;

namespace Fenrorel.StepLibrary
{
	[ReturnCodesAttribute(new string[] { "Next" })]
	[DesignerDisplayNameAttribute("Alert Monitor")]						// Display name in IDE
	[DesignerDescriptionAttribute("Sends a message to the Event Monitor application.")]
	[DesignerPaletteCategoryAttribute("Communications")]				// Where in Toolbox this script can be found
	[NonBlocking]
	public class AlertMonitor : StepBase { 
		#region Properties
		private string _Message;
		[DesignerDescriptionAttribute("The message to send.")]
		public string Message
		{
			// Only null triggers the fallback text; an explicitly empty string is sent as it is.
			protected get { if(_Message != null) return _Message; return "Message body not set. Please contact your system administrator."; }
			set { _Message = value; }
		}
		
		private string _Facility;
		[OptionalAttribute]
		public string Facility
		{
			protected get { if(_Facility != null) return _Facility; return "Scripter"; }
			set { _Facility = value; }
		}					

		private string _Severity;
		[DesignerDisplayNameAttribute("Severity")]
		[DesignerDescriptionAttribute("The severity of the event:\r\n1\tNotification\r\n2\tWarning\r\n3\tError\r\n4\tFatal Error\r\n")]
		[LegalValuesAttribute(new string[] { "1", "2", "3", "4" })]
		public string Severity
		{
			// Defaults to "4", the highest level listed in the description; the getter does not
			// check a set value against LegalValues.
			protected get { if(_Severity!= null) return _Severity; return "4"; }
			set { _Severity = value; }
		}
		#endregion

		public override void BeginStep()
		{
			try
			{
				SoftdialMessageBuilder msgAM = new SoftdialMessageBuilder("CG:MA:NE");

				msgAM.Add("\\MS", Message);
				msgAM.Add("\\SE", Severity);
                msgAM.Add("\\TD", TenantDescriptor);
				msgAM.Add("\\FA", Facility);

				SendMessage(msgAM);
			}
			catch(Exception ex)
			{
				RaiseErrorNotification(string.Format("Exception formatting alert message: {0}", ex.Message));
			}

			// Also reached after the catch, so a formatting or send failure still continues down
			// the Next path.
			EndStep("Next");
		}
	}
}
