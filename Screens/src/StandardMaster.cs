/*
 * Holds one string, __sysStatusAndTime; outside code can set it, but the private getter limits
 * reading to this class.
 */
using Fenrorel.StepLibrary;
namespace Screens
{
    public class StandardMaster : BdfStepBase
    {
        private string _sysStatusAndTime;

        #region BDF Properties

        public string __sysStatusAndTime
        {
            private get { return _sysStatusAndTime; }
            set { _sysStatusAndTime = value; }
        }

        #endregion

    }
}
