/*
 * Pulls up to ten values out of a query result held as XML, one per configured field name, all
 * from the single row chosen by RawNumber. The document, row number and field names arrive through
 * write-only properties. BeginStep parses the document once, and ExtractValue turns each field
 * name into an XPath lookup whose text lands in the matching read-only Result property. Any parse
 * or XPath failure raises an error notification and ends the step with Fail; otherwise it ends
 * with Next.
 */
using System;
using System.Xml;
namespace Fenrorel.StepLibrary
{
	/// <summary>
	/// Summary Extracts SQL Task output.
	/// </summary>
	[ReturnCodes("Next","Fail")]
	[DesignerPaletteCategory("Database")]
	[DesignerDisplayName("Extract SQL Output")]
	[DesignerDescription("Extracts XML into seperate fields. Use with the output from the Execute SQL Select step")]
    [NonBlocking]
    public class ExtractSQLOutput : StepBase
    {
        /// <summary>
        /// The _doc, _RawNumber and _DBFld fields are written only by the setters below and read
        /// only in BeginStep and ExtractValue; a field name that is never set stays null and yields
        /// an empty result.
        /// </summary>
        private string _doc = null;
        private string _RawNumber = null;
        private string _DBFld1 = null;
        private string _DBFld2 = null;
        private string _DBFld3 = null;
        private string _DBFld4 = null;
        private string _DBFld5 = null;
        private string _DBFld6 = null;
        private string _DBFld7 = null;
        private string _DBFld8 = null;
        private string _DBFld9 = null;
        private string _DBFld10 = null;
        /// <summary>
        /// Each result is null until BeginStep runs, then an empty string for any field with no
        /// name or no matching node.
        /// </summary>
        private string _Result1 = null;
        private string _Result2 = null;
        private string _Result3 = null;
        private string _Result4 = null;
        private string _Result5 = null;
        private string _Result6 = null;
        private string _Result7 = null;
        private string _Result8 = null;
        private string _Result9 = null;
        private string _Result10 = null;

        ///<summary>
        /// XML Document to extract from.
        ///</summary>
        public string doc
        {
            set
            {
                _doc = value; 
            }
        }

        /// <summary>
        /// Inserted as written into the XPath position predicate, counted from 1; if it is unset
        /// while any field name is given, the path contains Row[], which throws and ends the step
        /// with Fail.
        /// </summary>
        [DesignerDisplayName("Database Row Number")]
        public string RawNumber
        {
            set
            {
                _RawNumber = value;
            }
        }

        [DesignerDisplayName("Database Field 1")]
        public string DBFld1
        {
            set
            {
                _DBFld1 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 2")]
        public string DBFld2
        {
            set
            {
                _DBFld2 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 3")]
        public string DBFld3
        {
            set
            {
                _DBFld3 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 4")]
        public string DBFld4
        {
            set
            {
                _DBFld4 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 5")]
        public string DBFld5
        {
            set
            {
                _DBFld5 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 6")]
        public string DBFld6
        {
            set
            {
                _DBFld6 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 7")]
        public string DBFld7
        {
            set
            {
                _DBFld7 = value;
            }
        }


        [Optional]
        [DesignerDisplayName("Database Field 8")]
        public string DBFld8
        {
            set
            {
                _DBFld8 = value;
            }
        }

        [Optional]
        [DesignerDisplayName("Database Field 9")]
        public string DBFld9
        {
            set
            {
                _DBFld9 = value;
            }
        }

         [Optional]
        [DesignerDisplayName("Database Field 10")]
        public string DBFld10
        {
            set
            {
                _DBFld10 = value;
            }
        }

        [DesignerDisplayName("Result Field 1")]
        public string Result1
        {
            get
            {
                return _Result1;
            }
        }

        [DesignerDisplayName("Result Field 2")]
        [Optional]
        public string Result2
        {
            get
            {
                return _Result2;
            }
        }

        [DesignerDisplayName("Result Field 3")]
        [Optional]
        public string Result3
        {
            get
            {
                return _Result3;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 4")]
        public string Result4
        {
            get
            {
                return _Result4;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 5")]
        public string Result5
        {
            get
            {
                return _Result5;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 6")]
        public string Result6
        {
            get
            {
                return _Result6;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 7")]
        public string Result7
        {
            get
            {
                return _Result7;
            }
        }


        [Optional]
        [DesignerDisplayName("Result Field 8")]
        public string Result8
        {
            get
            {
                return _Result8;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 9")]
        public string Result9
        {
            get
            {
                return _Result9;
            }
        }

        [Optional]
        [DesignerDisplayName("Result Field 10")]
        public string Result10
        {
            get
            {
                return _Result10;
            }
        }

        /// <summary>
        /// Execute the step's functionality
        /// </summary>
        public override void BeginStep()
        {
            try
            {
                XmlDocument msgdoc = new XmlDocument();
                // LoadXml throws on malformed or null XML, which goes to the catch below and ends
                // the step with Fail.
                msgdoc.LoadXml(this._doc);

                // Results are assigned in order, so if a later lookup throws, the earlier Result
                // properties already hold this run's values while the later ones keep what they
                // held before. If every field name is empty, no XPath is evaluated and the step
                // ends with Next and all results empty.
                _Result1 = ExtractValue(msgdoc, _DBFld1);
                _Result2 = ExtractValue(msgdoc, _DBFld2);
                _Result3 = ExtractValue(msgdoc, _DBFld3);
                _Result4 = ExtractValue(msgdoc, _DBFld4);
                _Result5 = ExtractValue(msgdoc, _DBFld5);
                _Result6 = ExtractValue(msgdoc, _DBFld6);
                _Result7 = ExtractValue(msgdoc, _DBFld7);
                _Result8 = ExtractValue(msgdoc, _DBFld8);
                _Result9 = ExtractValue(msgdoc, _DBFld9);
                _Result10 = ExtractValue(msgdoc, _DBFld10);

                this.EndStep("Next");
            }
            catch (Exception er)
            {
                // A failure on any one field fails the whole step, not just that field.
                this.RaiseErrorNotification("Error reading XML document: " + er.Message);
                this.EndStep("Fail");
            }
        }

        /// <summary>
        /// Builds an absolute XPath under the QueryResult root from the row number and field name
        /// and returns the first matching node's text. Example: RawNumber "2" and field "City" give
        /// /QueryResult/Row[2]/City, the City child of the second Row element. A null, empty or
        /// single-space field name, or a path that matches nothing, returns an empty string.
        /// </summary>
        private string ExtractValue(XmlDocument xmldoc, string fieldName)
        {
            // Only a name of exactly one space is treated like an empty one; other whitespace-only
            // names still reach the XPath.
            if (!string.IsNullOrEmpty(fieldName) && fieldName != " ")
            {
                string path = string.Format("/QueryResult/Row[{0}]/{1}", _RawNumber, fieldName);
                XmlNode node = xmldoc.SelectSingleNode(path);
                if (node != null)
                {
                    // InnerText joins the text of all descendants, so a field element with child
                    // elements returns their concatenated text.
                    return node.InnerText;
                }
            }
            return string.Empty;
        }
    }
}
