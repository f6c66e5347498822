using System;
using Fenrorel.Mdn;

namespace Fenrorel.StepLibrary
{
	///	<summary>
    ///	<b>Name:</b> ConvertDateTime.<br/>
    ///	<b>Date Created:</b> 07/07/2008.<br/>
    ///	<b>Purpose:</b> Converts local time of machine where scripter service is running to universal time<br/>
    ///	<b>Procedure:</b> 
    ///	1. Obtain date time span for converting
    ///	2. Convert initial date time to new date time through timespan
    ///	3. Return result
    ///	<b>Exceptions:</b> 
    /// "Error parsing local time."
	/// "Error converting local time to UTC."
	/// <b>Rulesets:</b><br/>
	/// <br/>
	/// <br/>
	/// <b>Input:</b> None.<br/>
	/// <br/>
	/// <b>Output:</b> None.
	/// </summary>
    [StepAttribute(), ReturnCodesAttribute(new String[] { "OK", "Error" }), DesignerPaletteCategory("Date Time"), DesignerDisplayName("Local Time to UTC"), DesignerDescriptionAttribute("Converts local time of machine where scripter service is running to universal time")]
    public class ConvertDateTime : StepBase
    {
        private string _LocalTime;

        public ConvertDateTime()
        {
            _LocalTime = string.Empty;
            _Result = string.Empty;
        }

        ///	<attribute>
        ///	<term>Local Time</term>
        ///	<description>Local time to be converted</description>
        ///	</attribute>
        [DesignerDisplayName("Local Time")]
        [DesignerDescription("Local time to be converted")]
        public string LocalTime
        {
            private get { return (_LocalTime); }
            set { _LocalTime = value; }
        }

        private string _Result;

        ///	<attribute>
        ///	<term>Result</term>
        ///	<description>Converted time</description>
        ///	</attribute>
        [DesignerDescription("Converted time")]
        public string Result
        {
            get { return _Result; }
            private set { _Result = value; }
        }


        ///	<attribute>
        ///	<term>Format</term>
        ///	<description>Format of the local time time. Empty string - use default format</description>
        ///	</attribute>
        [Optional]
        [DesignerDisplayName("Format")]
        [DesignerDescription("Format of the local time time. Empty string - use default format")]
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
                DateTime dt;

                try
                {
					//parse local time values
                    if (Format == null || Format == "")
                    {
                        // The parsed value usually has an unspecified Kind, and ToUniversalTime
                        // then treats it as machine-local time; if the input text carries an
                        // offset, Parse shifts it to local time first.
                        dt = DateTime.Parse(_LocalTime); 
                    }
                    else
                    {
                        dt = DateTime.ParseExact(_LocalTime, Format, null);
                    }
                }
                catch (Exception ex)
                {
					//raise error for parse error
                    RaiseErrorNotification(String.Format("Error parsing local time. LocalTime - {0}. Format - {1}. Error Messase - {2}", LocalTime, Format, ex.Message));
                    EndStep("Error");
                    return;
                }

                //convert to utc
                DateTime utcDt = dt.ToUniversalTime();

				//returns converted values
                if (Format == null || Format == "")
                {
					Result = utcDt.ToString();
                }
                else
                {
                    Result = utcDt.ToString(Format);
                }

                //trace step in processing utility
                StepTrace(String.Format("Result = {0}. Format ={1}, Local Time={2}", Result, Format, LocalTime));
                EndStep("OK");
            }
            catch (Exception error)
            {
				//raise error for general exception
                RaiseErrorNotification(String.Format("Error converting local time to UTC. LocalTime - {0}. Format - {1}. Error Messase - {2}", LocalTime, Format, error.Message));
                EndStep("Error");
            }
        }

    }
}
