namespace Fenrorel.StepLibrary
{
	/// <summary>
	/// ExitScript is used to end the script and return the specified
	/// exit code to the TelemarketerScripter.
	/// </summary>
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Exit Script")]
    [DesignerDescription("Exits the script with an exit code.")]
    [NonBlocking]
    public class ExitScript : StepBase
	{
        #region Parameters

        private string _ExitCode;

        /// <summary>
        /// A return code to pass to the Scripter application.
        /// </summary>
        [DesignerDisplayName("Exit Code")]
        [DesignerDescription("An exit code to pass to the Scripter application.")]
        public string ExitCode
        {
            set
            {
                this._ExitCode = value;
            }
        }

        /// <summary>
        /// Any value other than exactly "true" in lower case, including "True", discards the field
        /// bindings on exit.
        /// </summary>
        private string _UpdateBindings = "true";

        /// <summary>
        /// An optional field that determines whether the field bindings in the Telemarketer application
        /// will be updated when the script exits.  If this field is set to false, then any field bindings
        /// and field updates are discarded after the execution of this step.  Default=true.
        /// </summary>
        [Optional]
        [DesignerDisplayName("Copy script fields on exit")]
        [DesignerDescription("Acceptable values:\r\n'false' - will not copy script fields on exit.\r\n'true' – (default) will copy script fields on exit.")]
        [LegalValues("true", "false")]
        public string UpdateBindings
        {
            set
            {
                this._UpdateBindings = value;
            }
        }

        #endregion 

        /// <summary>
        /// Runtime method invoked by TelemarketerScripter to execute this step.
        /// </summary>
        public override void BeginStep()
		{
            this.StepTrace("Fenrorel.StepLibrary.ExitScript.BeginStep() Debugger.Break()");
            
            this.StepTrace("Exit Code: "+ ((this._ExitCode == null) ? "<none>" : this._ExitCode  ));

            // EndScript completes the step through the scripter, so EndStep must not also be
            // called here.
            this.Scripter.EndScript(this, this._ExitCode, _UpdateBindings == "true" );

            // Calling EndStep is not legal in this step since the 
            // scripter goes to a normal exit and sends step completion.
        }
    }
}
