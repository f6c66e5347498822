using System;


namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> StringToOleTime.<br/>
    ///	<b>Date Created:</b> 07/08/2008.<br/>
    ///	<b>Purpose:</b> Converts a string in specific format to OLE Time<br/>
    ///	<b>Procedure:</b> 
    ///	1. Check is string time is empty or null, if not
    ///	is empty, obtain string time value
    ///	2. Obtain format type of input
    ///	<b>Exceptions:</b> 
    /// "Error converting string to OLE time."
	/// "Input value must not be null or empty string"
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("String to OLE Time"), DesignerDescriptionAttribute("Converts a string in specific format to OLE Time")]
    public class StringToOleTime : StepBase
    {
        public StringToOleTime()
        {

        }

        ///	<attribute>
        ///	<term>OLE Time</term>
        ///	<description>Double value with OLE time</description>
        ///	</attribute>
        [DesignerDisplayName("OLE Time")]
        [DesignerDescription("Double value with OLE time")]
        public string OleTime
        {
            get { return (_OleTime); }
            private set { _OleTime = value; }
        }

        ///	<attribute>
        ///	<term>Format</term>
        ///	<description>Format of the string time. Empty string - use default format</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Format")]
        [DesignerDescription("Format of the string time. Empty string - use default format")]
        public string Format
        {
            private get { return _Format; }
            set { _Format = value; }
        }


        ///	<attribute>
        ///	<term>String Time</term>
        ///	<description>The input time in string representation. For example, 2008-04-10T06:30:00</description>
        ///	</attribute>
        [DesignerDisplayName("String Time")]
        [DesignerDescription("The input time in string representation. For example, 2008-04-10T06:30:00")]
        public string StringTime
        {
            private get { return _StringTime; }
            set { _StringTime = value; }
        }

        private string _OleTime;
        private string _Format;
        private string _StringTime;

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            if (StringTime == null || StringTime == "")
            {
                RaiseErrorNotification("Input value must not be null or empty string");
                EndStep("Error");
                return;
            }

            try
            {
				//parse string time into format
                DateTime dt;
                if (Format == null || Format == "")
                {                    
                    // Without a Format the current culture decides how the string is read; the
                    // sortable pattern such as 2008-04-10T06:30:00 parses in any culture.
                    dt = DateTime.Parse(_StringTime);
                }
                else
                {
                    dt = DateTime.ParseExact(_StringTime, Format, null);
                }
				//convert DateTime into OLE equivalent
                OleTime = dt.ToOADate().ToString();
            }
            catch (Exception e)
            {
                RaiseErrorNotification(String.Format("Error converting string to OLE time. StringTime - {0}. Format - {1}. Error Messase - {2}", StringTime, Format, e.Message));
                EndStep("Error");
                return;
            }

            EndStep("OK");
        }

    }
}
