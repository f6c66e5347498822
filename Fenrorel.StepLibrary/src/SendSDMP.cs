/*
 * Sends a message supplied through FullMessage with a fresh TK token appended and starts a 10
 * second timer. Any of five MV message types ends the step with Next without checking the token.
 * Any of five ER types ends it with Failed only when the reply carries this run's token. The timer
 * and any exception from sending also end it with Failed.
 */
using System;

using Fenrorel.Mdn.SDConnection;

namespace Fenrorel.StepLibrary
{
	[ReturnCodes("Failed","Next")]
	[DesignerPaletteCategory("Communications")]
	[DesignerDisplayName("Send SDMP Message")]
	[DesignerDescription("Send SDMP Message")]
	[ConsumesMessages]
	public class SendSDMP : StepBase
	{
		private string _FullMessage;
		private string _messageToken;

		/// <summary>
		/// The message to send.
		/// </summary>
		[DesignerDisplayName("Message")]
		[DesignerDescription("Message")]
		public string FullMessage 
		{
			set
			{
				_FullMessage = value;
			}
		}

		public override void BeginStep()
		{
			_messageToken = Guid.NewGuid().ToString("N");
			this.StartTimer(10);

			// Add extra handlers for error that we can treat as fails
			this.MessageHandler["CG_AG_ER"] = new Action<SoftdialMessage>(HandleER);
			this.MessageHandler["CG_MA_ER"] = new Action<SoftdialMessage>(HandleER);
			this.MessageHandler["CG_CA_ER"] = new Action<SoftdialMessage>(HandleER);
			this.MessageHandler["CG_US_ER"] = new Action<SoftdialMessage>(HandleER);
			this.MessageHandler["ER"] = new Action<SoftdialMessage>(HandleER);

			this.MessageHandler["CG_MA_MV"] = new Action<SoftdialMessage>(this.HandleMV);
			this.MessageHandler["CG_AG_MV"] = new Action<SoftdialMessage>(this.HandleMV);
			this.MessageHandler["CG_CA_MV"] = new Action<SoftdialMessage>(this.HandleMV);
			this.MessageHandler["CG_US_MV"] = new Action<SoftdialMessage>(this.HandleMV);
			this.MessageHandler["MV"] = new Action<SoftdialMessage>(this.HandleMV);

			try
			{
				// The stored message itself is extended, and the token added here is the one
				// HandleER compares replies against.
				this._FullMessage = string.Format("{0}\\TK{1}", this._FullMessage, _messageToken);
			    this.StepTrace(_FullMessage);
                SendMessage(this._FullMessage);
			}
			catch(Exception err)
			{
				this.RaiseErrorNotification(string.Format("Exception with message {0}", err.Message));
				this.EndStep("Failed");
			}
		}

		private void HandleMV(SoftdialMessage message)
		{
			// The reply text is traced for diagnosis; the Next outcome does not depend on its
			// content.
			this.StepTrace(message.Message);
			this.EndStep("Next");
		}

		private void HandleER(SoftdialMessage message)
		{
			if (LibraryUtility.MatchesErrorMessageToken(message, _messageToken))
			{
				this.StepTrace(message.Message);
				EndStep("Failed");
			}
		}

		public override void TimerExpired()
		{
			EndStep("Failed");
		}
	}
}
