/*
 * Checks an expiry year and month against today's date and ends Valid unless the card's last month
 * is already past.
 */
using System;


namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Credit Card")]
    [DesignerDisplayName("Credit Card Expiry Date")]
    [DesignerDescription("Checks a credit card expiry date is valid.")]
    [ReturnCodes(new string[] { "Valid", "NotValid" })]
    [NonBlocking]
    public class CreditCardExpiryDate : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                // Reads the backing fields, not the getters. A value never set is null,
                // Convert.ToInt32 makes it 0, and that is below the current year, giving NotValid.
                // A two-digit year such as 25 is also below it.
                if (Convert.ToInt32(_EndYear) < DateTime.Today.Year)
                {
                    this.EndStep("NotValid");
                    return;
                }
                if (Convert.ToInt32(_EndYear) == DateTime.Today.Year)
                {
                    // Within the current year only an earlier month fails, so a card expiring this
                    // month is still Valid.
                    if (Convert.ToInt32(_EndMonth) < DateTime.Today.Month)
                    {
                        this.EndStep("NotValid");
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // A year or month that is not a whole number ends NotValid.
                RaiseErrorNotification(string.Format("Exception checking expiry: {0}", e.Message));
                this.EndStep("NotValid");
                return;
            }

            this.EndStep("Valid");
        }

        private string _EndYear = null;
        [DesignerDisplayName("End Year")]
        public string EndYear
        {
            protected get
            {
                if (_EndYear != null)
                    return _EndYear;
                else
                    return "";
            }
            set { _EndYear = value; }
        }

        private string _EndMonth = null;
        [DesignerDisplayName("End Month")]
        public string EndMonth
        {
            protected get
            {
                if (_EndMonth != null)
                    return _EndMonth;
                else
                    return "";
            }
            set { _EndMonth = value; }
        }

    }
}
