/*
 * Non-blocking string steps for scripts, each a small class whose inputs arrive through
 * designer-set properties. Most input getters turn null into "", so BeginStep never sees a null
 * input. Each BeginStep does one operation, writes the result to an output property and ends the
 * step with a fixed outcome. Inputs and outputs are all strings, so lengths and positions are
 * parsed from text, either in BeginStep or in a setter. Where an operation can throw, BeginStep
 * catches the exception, reports it with RaiseErrorNotification and still ends the step.
 */
using System;
using Fenrorel.Mdn.SDConnection;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenrorel.StepLibrary
{
    #region String

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("String Length")]
    [DesignerDescription("Gets the length of string.")]
    [NonBlocking]
    public class StringLengthStep : StepBase
    {
        string _InputString;                // Field or value to get the length of
        string _Length;                     // length of the input string

        public override void BeginStep()
        {
            // Counts UTF-16 chars, so an unset input counts as 0. The result is stored as decimal
            // text because every output is a string.
            _Length = Convert.ToString(InputString.Length);
            EndStep("Next");
        }

        [DesignerDisplayName("The Input String")]
        [DesignerDescription("A string value or a field.")]
        public string InputString
        {
            protected get { return _InputString != null ? _InputString : ""; }
            set { _InputString = value; }
        }

        [DesignerDisplayName("Length")]
        [DesignerDescription("Length of the input string.")]
        public string Length
        {
            get { return _Length; }
            protected set { _Length = value; }
        }
    }

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("String Substitute")]
    [DesignerDescription("Within a string, replaces one part with another string.")]
    [NonBlocking]
    public class StringSubstituteStep : StepBase
    {
        private string _InputString;                // Field or value to search within
        private string _SearchString;               // Field or value to search for
        private string _ReplaceString;
        private string _OutputString;

        public override void BeginStep()
        {
            try
            {
                // String.Replace throws on an empty search string, and an unset SearchString reads
                // as "", so that case goes to the catch. Matching is ordinal and replaces every
                // occurrence: "a-b-c" with "-" replaced by "+" gives "a+b+c".
                _OutputString = InputString.Replace(SearchString, ReplaceString);
               
            }
            catch (Exception ex)
            {
                // On failure the input passes through unchanged, so later steps still get a usable
                // value.
                _OutputString = InputString;
                RaiseErrorNotification(string.Format("String Substitute exception: {0}", ex.Message));
            }

            EndStep("Next");
        }

        [DesignerDisplayName("The Input String")]
        [DesignerDescription("A string value or a field.")]
        public string InputString
        {
            protected get { return _InputString != null ? _InputString : ""; }
            set { _InputString = value; }
        }

        [DesignerDisplayName("Search String")]
        [DesignerDescription("The part of the string to be replaced.")]
        public string SearchString
        {
            protected get { return _SearchString != null ? _SearchString : ""; }
            set { _SearchString = value; }
        }

        [DesignerDisplayName("Replace String")]
        [DesignerDescription("A string to replace all occurrences of the search string.")]
        public string ReplaceString
        {
            protected get { return _ReplaceString != null ? _ReplaceString : ""; }
            set { _ReplaceString = value; }
        }

        [DesignerDisplayName("Output String")]
        [DesignerDescription("The result of the replacement(s).")]
        public string OutputString
        {
            get { return _OutputString; }
            protected set { _OutputString = value; }
        }
    }

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("Substring")]
    [DesignerDescription("Retrieves a substring from a string.\r\n" +
                         "The substring starts at a specified character position and has a specified length.")]

    [NonBlocking]
    public class StringSubstringStep : StepBase
    {
        string _InputString;                // Field or value to get a substring from. 
        string _StartPos;
        string _Length;
        string _OutputString;               // Substring to be returned

        public override void BeginStep()
        {
            try
            {
                // Reads to the end of the string when Length is empty or 0, or when it would reach
                // past the end. For "abcdef" with StartPos 2, Length 3 gives 2+3=5 < 6 and the
                // result "cde". Length 4 or 10 gives 6 or 12, both >= 6, and the result "cdef".
                if (Length == null || Length.Length == 0 || Int32.Parse(Length) == 0 || (Int32.Parse(Length) + Int32.Parse(StartPos) >= InputString.Length))
                {
                    // An empty or non-numeric StartPos, a negative one, or one past the end of the
                    // input throws and is caught. A StartPos equal to the input length gives "".
                    _OutputString = InputString.Substring(Int32.Parse(StartPos));                    
                }
                else
                {
                    // Only reached when StartPos + Length < InputString.Length. A negative Length
                    // or StartPos can still reach here, and it throws into the catch.
                    _OutputString = InputString.Substring(Int32.Parse(StartPos), Int32.Parse(Length));
                }
            }
            catch (Exception ex)
            {
                // Any failure yields an empty output rather than leaving the previous value in
                // place.
                _OutputString = string.Empty;
                RaiseErrorNotification(string.Format("String Substring exception: {0}", ex.Message));
            }

            EndStep("Next");
        }

        [DesignerDisplayName("The Input String")]
        [DesignerDescription("A string value or a field.")]
        public string InputString
        {
            protected get { return _InputString != null ? _InputString : ""; }
            set { _InputString = value; }
        }

        [DesignerDisplayName("Start Index")]
        [DesignerDescription("The index to the input string which indicates the first character of the substring.")]
        public string StartPos
        {
            protected get { return _StartPos != null ? _StartPos : ""; }
            set { _StartPos = value; }
        }

        [DesignerDisplayName("Length")]
        [DesignerDescription("The number of characters in the substring.")]
        [Optional]
        public string Length
        {
            protected get { return _Length != null ? _Length : ""; }
            set { _Length = value; }
        }

        [DesignerDisplayName("Output String")]
        [DesignerDescription("A string equivalent to the substring of Length that begins at Start Index.")]
        public string OutputString
        {
            get { return _OutputString; }
            protected set { _OutputString = value; }
        }
    }

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("Concatenate")]
    [DesignerDescription("Concatenates two input strings.\r\n" +
                         "The output string is the result of the concatenate operation.")]

    [NonBlocking]
    public class StringConcat : StepBase
    {
        string _InputString1;                
        string _InputString2;                
        string _OutputString;               
      
        public override void BeginStep()
        {
            try
            {
                // Null inputs read as "", so an unset input adds nothing: "ab" joined with an
                // unset second input gives "ab".
                _OutputString = string.Format("{0}{1}", InputString1, InputString2);
            }
            catch (Exception ex)
            {
                // On this path OutputString keeps whatever it held before.
                RaiseErrorNotification(string.Format("String format exception: {0}", ex.Message));
            }

            EndStep("Next");
        }

        [DesignerDisplayName("Input String 1")]
        [DesignerDescription("A string value or a field.")]
        public string InputString1
        {
            protected get { return _InputString1 != null ? _InputString1 : ""; }
            set { _InputString1 = value; }
        }

        [DesignerDisplayName("Input String 2")]
        [DesignerDescription("A string value or a field.")]
        public string InputString2
        {
            protected get { return _InputString2 != null ? _InputString2 : ""; }
            set { _InputString2 = value; }
        }

        [DesignerDisplayName("Output String")]
        [DesignerDescription("A string that is the concatenation of Input String 1 and Input String 2.")]
        public string OutputString
        {
            get { return _OutputString; }
            protected set { _OutputString = value; }
        }
    }

    [ReturnCodes("True", "False")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("Find String")]
    [DesignerDescription("Finds an instance of a substring within the input string.\r\n" +
                         "Returns True or false. If true, sets position variable")]

    [NonBlocking]
    public class StringFind : StepBase
    {
        string _InputString;                
        string _StartPosition;
        string _SearchString;
        string _Position;

        public override void BeginStep()
        {
            try
            {
                int pos;
                // StartPosition reads as "0" when it was never set, so this branch runs in that
                // case too. Only an explicitly empty value takes the else branch.
                if(StartPosition.Length > 0)
                {
                   // A non-numeric start, or one beyond the input length, throws and ends with
                   // False through the catch. An empty SearchString matches at the start index, so
                   // start 3 gives Position "3" and True.
                   pos = InputString.IndexOf(SearchString, Int32.Parse(StartPosition));
                }
                else
                {
                    pos = InputString.IndexOf(SearchString);
                }

                if (pos == -1)
                {
                    // Position is written only on a match, so after False it still holds any
                    // earlier result.
                    EndStep("False");
                }
                else
                {
                    Position = pos.ToString();
                    EndStep("True");
                }
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("String format exception: {0}", ex.Message));
                EndStep("False");
            }
        }

        [DesignerDisplayName("Input String")]
        [DesignerDescription("A string value or a field.")]
        public string InputString
        {
            protected get { return _InputString != null ? _InputString : ""; }
            set { _InputString = value; }
        }

        [DesignerDisplayName("Start Position")]
        [DesignerDescription("The Position to start searching within the input string. Defaults to start of string.")]
        [Optional]
        public string StartPosition
        {
            // The default here is "0", not "" as for the other inputs.
            protected get { return _StartPosition != null ? _StartPosition : "0"; }
            set { _StartPosition = value; }
        }

        [DesignerDisplayName("Search String")]
        [DesignerDescription("The string to search for.")]
        public string SearchString
        {
            protected get { return _SearchString != null ? _SearchString : ""; }
            set { _SearchString = value; }
        }

        [DesignerDisplayName("Position")]
        [DesignerDescription("The Position of the search string within the input string.")]
        [Optional]
        public string Position
        {
            get { return _Position; }
            protected set { _Position = value; }
        }
    }

    [ReturnCodes("True", "False")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("Find String matching regular expression")]
    [DesignerDescription("Finds an instance of a substring within the input string that matches a particular regular expression pattern")]

    [NonBlocking]
    public class StringFindRegex : StepBase
    {
        string _InputString;
        /// <summary>
        /// Kept as an int; the StartPosition setter converts the text once, when the value is
        /// assigned.
        /// </summary>
        int _StartPosition;
        string _SearchPattern;
        string _MatchValue;

        public override void BeginStep()
        {
            try
            {
                // A new Regex is built on every run. An invalid pattern throws ArgumentException
                // and ends with False. An empty pattern matches the empty string, giving True with
                // MatchValue "".
                Regex regex = new Regex(SearchPattern);
                // Searching begins at _StartPosition. A negative value or one beyond the input
                // length throws and is caught, giving False.
                Match match = regex.Match(InputString, _StartPosition);

                if (match.Success)
                {
                    _MatchValue = match.Value;
                    EndStep("True");
                    // Returning here lets the single EndStep("False") below serve both the
                    // no-match case and the exception case.
                    return;
                }
            }
            catch (Exception ex)
            {
                RaiseErrorNotification(string.Format("String format exception: {0}", ex.Message));
            }

            EndStep("False");
        }

        [DesignerDisplayName("Input String")]
        [DesignerDescription("A string value or a field.")]
        public string InputString
        {
            protected get { return _InputString != null ? _InputString : ""; }
            set { _InputString = value; }
        }

        [DesignerDisplayName("Start Position")]
        [DesignerDescription("The Position to start searching within the input string. Defaults to start of string.")]
        [Optional]
        public string StartPosition
        {
            protected get { return Convert.ToString(_StartPosition); }
            set {
                try
                {
                    // Convert.ToInt32 returns 0 for null. Non-numeric or out-of-range text throws
                    // and is caught below, so "abc" also gives 0.
                    _StartPosition = Convert.ToInt32(value);
                }
                catch(Exception)
                {
                    _StartPosition = 0;
                }
            }
        }

        [DesignerDisplayName("Search Pattern")]
        [DesignerDescription("The regular expression pattern to search for.")]
        public string SearchPattern
        {
            protected get { return _SearchPattern != null ? _SearchPattern : ""; }
            set { _SearchPattern = value; }
        }     

        [DesignerDisplayName("Match Value")]
        [DesignerDescription("The first value matched in the search string.")]
        [Optional]
        public string MatchValue
        {
            get { return _MatchValue; }
            protected set { _MatchValue = value; }
        }
    }

    [ReturnCodes("Next")]
    [DesignerPaletteCategory("String")]
    [DesignerDisplayName("String Modification")]
    [DesignerDescription("Modifies the input string. Supported modifications: To Lower, To Upper, Trim, Trim End and Trim Start .")]
    [NonBlocking]
    public class StringModificationStep : StepBase
    {
        [DesignerDisplayName("The Input String")]
        [DesignerDescription("The Input String")]
        public string InputString { private get { return _InputString != null ? _InputString : ""; } set { _InputString = value; } }
        string _InputString;

        [DesignerDisplayName("The Output String")]
        [DesignerDescription("The Modified Output String")]
        public string OutputString { get; private set; }


        [DesignerDisplayName("Modification")]
        [DesignerDescription("The Type of Modification")]
        [LegalValues("To Lower", "To Upper", "Trim", "Trim End", "Trim Start")]
        public string Modification { private get; set; }

        public override void BeginStep()
        {
            // Any value outside LegalValues leaves OutputString unchanged. A null InputString
            // is read as "".
            switch (Modification)
            {
                case "To Lower":
                    // ToLower and ToUpper apply the current culture's casing rules.
                    OutputString = InputString.ToLower();
                    break;

                case "To Upper":
                    OutputString = InputString.ToUpper();
                    break;

                case "Trim":
                    // Trim and its End and Start variants remove white-space characters only.
                    OutputString = InputString.Trim();
                    break;

                case "Trim End":
                    OutputString = InputString.TrimEnd();
                    break;

                case "Trim Start":
                    OutputString = InputString.TrimStart();
                    break;
            }

            EndStep("Next");
        }
    }

    #endregion  // String Functions
}
