/*
 * Defines a step class whose only setting, Exit_Enabled, is a string kept in a plain backing
 * field.
 */
using Fenrorel.StepLibrary;
namespace Screens
{
    public class DataFail : BdfStepBase
    {
        private string _exitEnabled;

        #region BDF Properties

        public string Exit_Enabled
        {
            get { return _exitEnabled; }
            set { _exitEnabled = value; }
        }

        #endregion
    }
}
