/*
 * Checks a card's start year and month against today's date and ends Valid unless the start lies
 * in the future.
 */
using System;


namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Credit Card")]
    [DesignerDisplayName("Credit Card Start Dates")]
    [DesignerDescription("Checks a credit card start date is valid.")]
    [ReturnCodes(new string[] { "Valid", "NotValid" })]
    [NonBlocking]
    public class CreditCardStartDate : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                // Uses the backing fields, so an unset field is null and Convert.ToInt32 reads it
                // as 0. An unset year is then never in the future, and the outcome is Valid.
                if (Convert.ToInt32(_StartYear) > DateTime.Today.Year)
                {
                    this.EndStep("NotValid");
                    return;
                }
                if (Convert.ToInt32(_StartYear) == DateTime.Today.Year)
                {
                    // In the current year a start month equal to this month is accepted; only a
                    // later month fails.
                    if (Convert.ToInt32(_StartMonth) > DateTime.Today.Month)
                    {
                        this.EndStep("NotValid");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // A year or month that is not a whole number ends NotValid rather than Valid.
                RaiseErrorNotification(string.Format("Exception checking start: {0}", e.Message));
                this.EndStep("NotValid");
                return;
            }
            this.EndStep("Valid");
        }

        private string _StartYear = null;
        [DesignerDisplayName("Start Year")]
        public string StartYear
        {
            protected get
            {
                if (_StartYear != null)
                    return _StartYear;
                else
                    return "";
            }
            set { _StartYear = value; }
        }

        private string _StartMonth = null;
        [DesignerDisplayName("Start Month")]
        public string StartMonth
        {
            protected get
            {
                if (_StartMonth != null)
                    return _StartMonth;
                else
                    return "";
            }
            set { _StartMonth = value; }
        }


    }
}
