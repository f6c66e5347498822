/*
 * Holds the string settings for a grid step: enabled flag, XML data, XPath, selected row, index
 * and key, plus Next and Select values. Each property only reads or writes its own backing field,
 * with no validation, parsing or conversion.
 */
using Fenrorel.StepLibrary;
namespace Screens
{
    public class DataViewScreen : BdfStepBase
    {
        private string _gridEnabled;
        private string _gridXmlData;
        private string _gridXPath;
        private string _gridSelectedRow;
        private string _gridSelectedRowIndex;
        private string _gridSelectedKey;
        private string _nextEnabled;
        private string _select;

        #region BDF Properties

        public string Grid_Enabled
        {
            get { return _gridEnabled; }
            set { _gridEnabled = value; }
        }

        public string Grid_XmlData
        {
            // The getter is private, so outside code can assign the XML data but cannot read it
            // back.
            private get { return _gridXmlData; }
            set { _gridXmlData = value; }
        }

        public string Grid_XPath
        {
            get { return _gridXPath; }
            set { _gridXPath = value; }
        }

        public string Grid_SelectedRow
        {
            get { return _gridSelectedRow; }
            // The setter is private, so outside code can only read the selected row; the selected
            // index and key below follow the same rule.
            private set { _gridSelectedRow = value; }
        }

        public string Grid_SelectedRowIndex
        {
            get { return _gridSelectedRowIndex; }
            private set { _gridSelectedRowIndex = value; }
        }

        public string Grid_SelectedKey
        {
            get { return _gridSelectedKey; }
            private set { _gridSelectedKey = value; }
        }


        public string Next_Enabled
        {
            get { return _nextEnabled; }
            set { _nextEnabled = value; }
        }

        public string Select
        {
            get { return _select; }
            set { _select = value; }
        }

        #endregion
    }
}
