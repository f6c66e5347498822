/*
 * Carries a selected key, row and index as plain strings; each property only reads and writes its
 * own field.
 */
using Fenrorel.StepLibrary;
namespace Screens
{
    public class Result : BdfStepBase
    {
        private string _selectedKey;
        private string _selectedRow;
        private string _selectedIndex;

        #region BDF Properties

        public string SelectedKey
        {
            get { return _selectedKey; }
            set { _selectedKey = value; }
        }

        public string SelectedRow
        {
            get { return _selectedRow; }
            set { _selectedRow = value; }
        }

        /// <summary>
        /// The index is stored as a string, so setting it does no number or range check.
        /// </summary>
        public string SelectedIndex
        {
            get { return _selectedIndex; }
            set { _selectedIndex = value; }
        }

        #endregion

    }
}
