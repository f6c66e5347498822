/*
 * Reads up to ten attribute values from one entry of an XML document and exposes them as Result1
 * to Result10. Each DBFld names an attribute, and RawNumber chooses the entry by XPath position
 * under /collection/entries. Fields that are null or a single space are skipped, and a missing
 * node leaves the matching result unchanged. Any load or XPath error ends the step with Fail after
 * an error notification.
 */
using System;
using System.Xml;


namespace Fenrorel.StepLibrary
{
	[DesignerDisplayName("Query Result Extract"), DesignerDescription("Use to extract output of the Data Query step. Extracts XML into seperate fields"),
	 NonBlocking, ReturnCodes("Next", "Fail"), DesignerPaletteCategory("Database")]
	public class QueryResultExtract : StepBase
	{
		/// <summary>
		/// Write-only input holding the XML text, which is parsed each time BeginStep runs.
		/// </summary>
		private string _doc;
		public string doc
		{
			set
			{
				_doc = value;
			}
		}

		/// <summary>
		/// Inserted as text into the XPath predicate. XPath positions start at 1, so "1" selects
		/// the first entry.
		/// </summary>
		private string _RawNumber;
		[DesignerDisplayName("Database Row Number")]
		public string RawNumber
		{
			set
			{
				_RawNumber = value;
			}
		}

		/// <summary>
		/// Each DBFldN is paired with ResultN by number.
		/// </summary>
		private string _DBFld1;
		[DesignerDisplayName("Database Field 1")]
		public string DBFld1
		{
			set
			{
				_DBFld1 = value;
			}
		}

		private string _DBFld2;
		[Optional]
		[DesignerDisplayName("Database Field 2")]
		public string DBFld2
		{
			set
			{
				_DBFld2 = value;
			}
		}

		private string _DBFld3;
		[Optional]
		[DesignerDisplayName("Database Field 3")]
		public string DBFld3
		{
			set
			{
				_DBFld3 = value;
			}
		}

		private string _DBFld4;
		[Optional]
		[DesignerDisplayName("Database Field 4")]
		public string DBFld4
		{
			set
			{
				_DBFld4 = value;
			}
		}

		private string _DBFld5;
		[Optional]
		[DesignerDisplayName("Database Field 5")]
		public string DBFld5
		{
			set
			{
				_DBFld5 = value;
			}
		}

		private string _DBFld6;
		[Optional]
		[DesignerDisplayName("Database Field 6")]
		public string DBFld6
		{
			set
			{
				_DBFld6 = value;
			}
		}

		private string _DBFld7;
		[Optional]
		[DesignerDisplayName("Database Field 7")]
		public string DBFld7
		{
			set
			{
				_DBFld7 = value;
			}
		}

		private string _DBFld8;
		[Optional]
		[DesignerDisplayName("Database Field 8")]
		public string DBFld8
		{
			set
			{
				_DBFld8 = value;
			}
		}

		private string _DBFld9;
		[Optional]
		[DesignerDisplayName("Database Field 9")]
		public string DBFld9
		{
			set
			{
				_DBFld9 = value;
			}
		}

		private string _DBFld10;
		[Optional]
		[DesignerDisplayName("Database Field 10")]
		public string DBFld10
		{
			set
			{
				_DBFld10 = value;
			}
		}

		/// <summary>
		/// Results are assigned only on a match, so a value from an earlier run remains when this
		/// run finds no node.
		/// </summary>
		private string _Result1;
		[DesignerDisplayName("Result Field 1")]
		public string Result1
		{
			get
			{
				return _Result1;
			}
		}

		private string _Result2;
		[Optional]
		[DesignerDisplayName("Result Field 2")]
		public string Result2
		{
			get
			{
				return _Result2;
			}
		}

		private string _Result3;
		[Optional]
		[DesignerDisplayName("Result Field 3")]
		public string Result3
		{
			get
			{
				return _Result3;
			}
		}

		private string _Result4;
		[Optional]
		[DesignerDisplayName("Result Field 4")]
		public string Result4
		{
			get
			{
				return _Result4;
			}
		}

		private string _Result5;
		[Optional]
		[DesignerDisplayName("Result Field 5")]
		public string Result5
		{
			get
			{
				return _Result5;
			}
		}

		private string _Result6;
		[Optional]
		[DesignerDisplayName("Result Field 6")]
		public string Result6
		{
			get
			{
				return _Result6;
			}
		}

		private string _Result7;
		[Optional]
		[DesignerDisplayName("Result Field 7")]
		public string Result7
		{
			get
			{
				return _Result7;
			}
		}

		private string _Result8;
		[Optional]
		[DesignerDisplayName("Result Field 8")]
		public string Result8
		{
			get
			{
				return _Result8;
			}
		}

		private string _Result9;
		[Optional]
		[DesignerDisplayName("Result Field 9")]
		public string Result9
		{
			get
			{
				return _Result9;
			}
		}

		private string _Result10;
		[Optional]
		[DesignerDisplayName("Result Field 10")]
		public string Result10
		{
			get
			{
				return _Result10;
			}
		}

		public override void BeginStep()
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// Malformed XML throws here and is reported through the catch below.
				doc.LoadXml(_doc);
				string path = null;

				// A lone space counts as unset, in the same way as null.
				if (_DBFld1 != null && _DBFld1 != " ")
				{
					// RawNumber "2" and DBFld1 "Name" give /collection/entries/entry[2]/@Name,
					// which is the Name attribute of the second entry.
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld1);
					// SelectSingleNode returns the first match or null.
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						// The InnerText of an attribute node is its value.
						_Result1 = node.InnerText;
					}
				}
				
				// Same lookup as field 1. Each field is independent, so setting only fields 1 and
				// 3 still fills Result1 and Result3.
				if (_DBFld2 != null && _DBFld2 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld2);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result2 = node.InnerText;
					}
				}

				if (_DBFld3 != null && _DBFld3 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld3);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result3 = node.InnerText;
					}
				}

				if (_DBFld4 != null && _DBFld4 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld4);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result4 = node.InnerText;
					}
				}

				// The same path template is used for every field, so all fields read attributes of
				// the same entry.
				if (_DBFld5 != null && _DBFld5 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld5);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result5 = node.InnerText;
					}
				}

				if (_DBFld6 != null && _DBFld6 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld6);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result6 = node.InnerText;
					}
				}

				if (_DBFld7 != null && _DBFld7 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld7);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result7 = node.InnerText;
					}
				}

				if (_DBFld8 != null && _DBFld8 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld8);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result8 = node.InnerText;
					}
				}

				if (_DBFld9 != null && _DBFld9 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld9);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result9 = node.InnerText;
					}
				}

				// This is the last of the ten slots; one step extracts at most ten attributes.
				if (_DBFld10 != null && _DBFld10 != " ")
				{
					path = string.Format("/collection/entries/entry[{0}]/@{1}", _RawNumber, _DBFld10);
					XmlNode node = doc.SelectSingleNode(path);
					if (node != null)
					{
						_Result10 = node.InnerText;
					}
				}

				// Next is reached even when no field matched, so empty results do not by
				// themselves mean failure.
				EndStep("Next");
			}
			catch (Exception e)
			{
				// Load errors, invalid XPath built from the field names, and any other exception
				// all end here.
				RaiseErrorNotification(string.Format("Error reading XML document: {0}", e.Message));
				EndStep("Fail");
			}
		}
	}
}
