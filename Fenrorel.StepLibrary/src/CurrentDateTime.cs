using System;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> CurrentDateTime.<br/>
    ///	<b>Date Created:</b> 04/10/2007.<br/>
    ///	<b>Purpose:</b> Generates the current date and time in 'sortable date/time pattern' format, E.g. 2008-04-10T06:30:00.<br/>
    ///	<b>Procedure:</b> Use DateTime.Now to generate current date time in specific format.
    ///	<b>Exceptions:</b> "Error in step Current Date Time."
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("Current Date Time"), DesignerDescriptionAttribute("Generates the current date and time in 'sortable date/time pattern' format, E.g. 2008-04-10T06:30:00."), NonBlockingAttribute]
    public class CurrentDateTime : StepBase
    {
        private string _UseUTC = string.Empty;

        public CurrentDateTime()
        {
            _UseUTC = string.Empty;
            _Result = string.Empty;
            _OleDtResult = string.Empty;
        }

        ///	<attribute>
        ///	<term>Use UTC</term>
        ///	<description>True or False. Whether to generate time in UTC. Default is False if not set.</description>
        ///	</attribute>
        [DesignerDisplayName("Use UTC")]
        [DesignerDescription("True or False. Whether to generate time in UTC. Default is False if not set.")]
        [Optional]
        public string UseUTC
        {
            private get { return (_UseUTC); }
            set { _UseUTC = value; }
        }

        private string _Result;

        ///	<attribute>
        ///	<term>Result</term>
        ///	<description>Capture the current date and time in string format</description>
        ///	</attribute>
        [DesignerDescription("Capture the current date and time in string format")]
        public string Result
        {
            get { return _Result; }
            private set { _Result = value; }
        }

        private string _OleDtResult;

        ///	<attribute>
        ///	<term>OleDtResult</term>
        ///	<description>Capture the current date and time in OLE automation date time format, E.g. 39952.5625.</description>
        ///	</attribute>
        [DesignerDisplayName("Numeric Result")]
        [DesignerDescription("Capture the current date and time in OLE automation date time format, E.g. 39952.5625.")]
        [Optional]
        public string OleDtResult
        {
            get { return _OleDtResult; }
            private set { _OleDtResult = value; }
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

        private string _Format;

        ///	<summary>
        ///	Processing of BeginStep will be performed here.
        ///	</summary>
        public override void BeginStep()
        {
            try
            {
                // The comparison ignores case, so "true", "TRUE" and "True" all select UTC.
                bool isUseUTC = (String.Compare(_UseUTC, Boolean.TrueString, true) == 0);
                bool isDontUseUTC = (String.Compare(_UseUTC, Boolean.FalseString, true) == 0);

                // Any value other than True or False, including empty, falls back to local time,
                // and the fallback is only traced and never treated as an error.
                if (!isUseUTC && !isDontUseUTC)
                {
                    StepTrace(String.Format("UseUTC={0}, default to {1}.", _UseUTC, isUseUTC));
                }

                // Now is read only once, so Result and OleDtResult describe the same instant.
                DateTime currentDt = DateTime.Now;
                if (isUseUTC)
                {
					//return string value
                    if (Format == null || Format == "")
                    {
                        Result = currentDt.ToUniversalTime().ToString();
                    }
                    else
                    {
                        Result = currentDt.ToUniversalTime().ToString(Format);
                    }
					//return ole date time value
                    OleDtResult = currentDt.ToUniversalTime().ToOADate().ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
					//return string value for local time
                    if (Format == null || Format == "")
                    {
                        Result = currentDt.ToString();
                    }
                    else
                    {
                        Result = currentDt.ToString(Format);
                    }
					//return ole date time value for local time
                    OleDtResult = currentDt.ToOADate().ToString(global::System.Globalization.CultureInfo.InvariantCulture);
                }
                EndStep("OK");
            }
            catch (Exception error)
            {
				//raise error for general exception
                RaiseErrorNotification(String.Format("Error in step Current Date Time. Format - {0}. Error Messase - {1}", Format, error.Message));
                EndStep("Error");
            }
        }

    }
}
