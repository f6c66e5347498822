using System;


namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> OleTimeToString.<br/>
    ///	<b>Date Created:</b> 07/08/2008.<br/>
    ///	<b>Purpose:</b> Converts OLE time to string format<br/>
    ///	<b>Procedure:</b> 
    ///	1. Parse OLE time into OLE value
    ///	2. Check if format is empty, if not obtain format
    ///	<b>Exceptions:</b> 
    /// "Error converting time from OLE to string"
	/// "Input value must not be null or empty string"
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("OLE Time to String"), DesignerDescriptionAttribute("Converts OLE time to string format")]
    public class OleTimeToString : StepBase
    {
        public OleTimeToString()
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
            private get { return _OleTime; }
            set { _OleTime = value; }
        }

        ///	<attribute>
        ///	<term>Format</term>
        ///	<description>Format of the output value. Empty string - use default format</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Format")]
        [DesignerDescription("Format of the output value. Empty string - use default format")]
        public string Format
        {
            private get { return _Format; }
            set { _Format = value; }
        }

        ///	<attribute>
        ///	<term>FormattedTime</term>
        ///	<description>The output formatted time in string representation</description>
        ///	</attribute>
        [DesignerDisplayName("Formatted Time")]
        [DesignerDescription("The output formatted time in string representation")]
        public string FormattedTime
        {
            get { return _FormattedTime; }
            private set { _FormattedTime = value; }
        }

        private string _OleTime;
        private string _Format;
        private string _FormattedTime;

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            // Empty input is rejected before parsing so that it is not read as a zero OLE date.
            if (OleTime == null || OleTime == "")
            {
                RaiseErrorNotification("Input value must not be null or empty string");
                EndStep("Error");
                return;
            }

            double oleDt;
			//parse OLE time
            if (!Double.TryParse(OleTime, out oleDt))
            {
                // FormattedTime is set to the literal "Error" on failure, so later steps see a
                // non-empty value.
                FormattedTime = "Error";
                RaiseErrorNotification("Error converting time from OLE to string. Parse error. Input value - " + OleTime);
                EndStep("Error");
                return;
            }

            DateTime dt;
            try
            {
                // FromOADate throws for values outside the OLE range, and that case is reported
                // separately from the parse error.
                dt = DateTime.FromOADate(oleDt);
            }
            catch (Exception e1)
            {
                FormattedTime = "Error";
                RaiseErrorNotification("Error converting time from OLE to string" + e1.Message);
                EndStep("Error");
                return;
            }

			//return as string value
            if (Format != null && Format.Length != 0)
            {
                try
                {
                    FormattedTime = dt.ToString(Format);
                }
                catch (FormatException e2)
                {
                    // A Format that is not a date format gives Error, like the failures above.
                    FormattedTime = "Error";
                    RaiseErrorNotification("Error converting time from OLE to string: " + e2.Message);
                    EndStep("Error");
                    return;
                }
            }
            else
            {
                FormattedTime = dt.ToString();
            }

            EndStep("OK");
        }

    }
}
