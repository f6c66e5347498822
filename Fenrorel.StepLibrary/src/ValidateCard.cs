using System;
using System.Text;
using System.Text.RegularExpressions;
using Fenrorel.Mdn.SDConnection;


namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("Credit Card")]
    [DesignerDisplayName("Validate Card")]
    [DesignerDescription("Checks a credit card number is valid and determines the card type.")]
    [ReturnCodes(new string[] { "Valid", "NotValid" })]
    [NonBlocking]
    public class ValidateCard : StepBase
    {
        public enum CreditCardTypeType
        {
            Visa,
            MasterCard,
            Discover,
            Amex,
            Switch,
            Solo
        }

        // Defines a regular expression which represents the card number.
        // Named groups identify the card type; the digit groups may be separated
        // by a single space or hyphen, used consistently throughout the number.
        const string cardRegex =
            @"^(?:(?<Visa>4\d{3})|(?<MasterCard>5[1-5]\d{2})|(?<Discover>6011)|(?<DinersClub>(?:3[68]\d{2})|(?:30[0-5]\d))|(?<Amex>3[47]\d{2}))([ -]?)(?(DinersClub)(?:\d{6}\1\d{4})|(?(Amex)(?:\d{6}\1\d{5})|(?:\d{4}\1\d{4}\1\d{4})))$";

        // Strips everything but digits, checks for 13 to 18 digits, and then applies the Luhn
        // check.
        public override void BeginStep()
        {
            try
            {
                /////////////// remove non-digits /////////////////////////
                StringBuilder digits = new StringBuilder();
                for (int cnt = 0; cnt < CardNumber.Length; cnt++)
                {
                    // Only ASCII 0 to 9 are kept, so spaces and hyphens drop out. For example,
                    // "4111-1111-1111-1111" becomes 16 digits.
                    if ("0123456789".IndexOf(CardNumber.Substring(cnt, 1)) >= 0)
                    {
                        digits.Append(CardNumber.Substring(cnt, 1));
                    }
                }

                //////////////// validates against length ////////////////////////
                ////////////// Accepted card numbers are 13 to 18 digits long
                if (digits.Length < 13 || digits.Length > 18)
                {
                    this.EndStep("NotValid");
                    return;
                }

                // zero-extend the number 
                // The number is zero-extended to 18 digits.
                // Zero extension doesnt affect the algorithm, but allows all numbers to be treated as 18 digits long. 
                for (int cnt = digits.Length + 1; cnt <= 18; cnt++)
                {
                    // Zeros are padded on the left to make 18 digits, so the rightmost digit is
                    // always in an even position and gets weight 1. Leading zeros add nothing to
                    // the sum.
                    digits.Insert(0, "0");
                }

                ////////// calculate checksum /////////////////////
                int checksum = 0; // this is the total/checksum
                int multiplier;
                int num;          // this is the current digit of the card number
                int product;
                string cardnum = digits.ToString();
                for (int cnt = 1; cnt <= 18; cnt++)
                {
                    // Odd positions, counted from the left, get weight 2. For example, a digit 7
                    // gives 14, and 14 - 9 = 5.
                    multiplier = 1 + (cnt % 2);
                    num = int.Parse(cardnum.Substring(cnt - 1, 1));
                    product = num * multiplier;
                    if (product > 9) product = product - 9;
                    checksum += product;
                }

                // validate checksum
                bool checkOK;  // validates checksum
                checkOK = ((checksum % 10) == 0);
                if (checkOK)
                {
                    // The type is matched against the original input, not the stripped digits. A
                    // number that passes the check but fits none of the patterns gives an empty
                    // CardType, because a null nullable gives "" from ToString.
                    CreditCardTypeType? cardType = GetCardTypeFromNumber(this.CardNumber);
                    _CardType = cardType.ToString();
                    this.EndStep("Valid");
                    return;
                }
            }
            catch (Exception e)
            {
                RaiseErrorNotification(string.Format("Exception thrown in ValidateCard: {0}", e.Message));
            }

            this.EndStep("NotValid");
        }

        /// <summary>
        /// perform the regex match to determine the type of card - using named groups here.
        /// </summary>
        /// <param name="cardNum"></param>
        /// <returns></returns>
        public CreditCardTypeType? GetCardTypeFromNumber(string cardNum)
        {
            // Diners Club is matched by the pattern but never returned. Switch and Solo have no
            // pattern at all, so neither can be reported.
            Regex r = new Regex(cardRegex);
            GroupCollection groups = r.Match(cardNum).Groups;
            if (groups[CreditCardTypeType.Amex.ToString()].Success)
                return CreditCardTypeType.Amex;

            if (groups[CreditCardTypeType.MasterCard.ToString()].Success)
                return CreditCardTypeType.MasterCard;

            if (groups[CreditCardTypeType.Visa.ToString()].Success)
                return CreditCardTypeType.Visa;

            if (groups[CreditCardTypeType.Discover.ToString()].Success)
                return CreditCardTypeType.Discover;

            return null;
        }

        private string _CardNumber = null;
        [DesignerDisplayName("Card Number")]
        [DesignerDescription("The credit card number")]
        public string CardNumber
        {
            protected get
            {
                if (_CardNumber != null)
                    return _CardNumber;
                else
                    return "";
            }
            set { _CardNumber = value; }
        }

        private string _CardType = null;
        [Optional]
        [DesignerDisplayName("Card Type")]
        [DesignerDescription("The card type as calculated from the Card Number. Supports any of the following: Visa, MasterCard, Discover, Amex, Switch, Solo. This value is available when outcome is Valid.")]
        public string CardType
        {
            get
            {
                if (_CardType != null)
                    return _CardType;
                else
                    return "";
            }
        }
    }
}
