/*
 * Parses an XML string, runs up to ten XPath queries against it and stores each match as text in
 * the result with the same number. It ends Next, or Fail if the document or a query cannot be
 * processed. A namespace manager built before the queries lets prefixed names resolve, using the
 * root element's declarations, a single configured prefix, or both. Each query is independent: a
 * blank query is skipped, and a query that matches nothing leaves its result untouched.
 */
using System;
using Fenrorel.Mdn.SDConnection;
using System.Xml;

namespace Fenrorel.StepLibrary
{
	[DesignerDescription("Extract XML into separate fields"), DesignerDisplayName("Extract XML"), DesignerPaletteCategory("Data")]
	[ReturnCodes(new string[]
	{
		"Next",
		"Fail"
	})]
	[NonBlocking]
	public class ExtractXml : StepBase
	{
		public override void BeginStep()
		{
            try
            {
                XmlDocument extractedXmlDoc = new XmlDocument();
                // A string that is not well-formed XML throws here, and the step ends Fail before
                // any result is set.
                extractedXmlDoc.LoadXml(_doc);
                
                XmlNamespaceManager nsMgr;
                // Only the exact text "Yes" enables this. Any other value, including "yes", gives
                // an empty manager.
                if (UseRootNodeNamespaces != null && UseRootNodeNamespaces == "Yes")
                {
                    nsMgr = CreateNsMgrFromRoot(extractedXmlDoc);
                }
                else
                {
                    nsMgr = new XmlNamespaceManager(extractedXmlDoc.NameTable);
                }
                // The configured prefix is added only when both parts are given and the root has
                // not already declared that prefix. A root declaration therefore wins over the
                // configured URI.
                if (!string.IsNullOrEmpty(this.NamespacePrefix) && 
                    !string.IsNullOrEmpty(this.NamespaceUri) &&
                    !nsMgr.HasNamespace(this.NamespacePrefix))
                {
                    nsMgr.AddNamespace(this.NamespacePrefix, this.NamespaceUri);
                }
                XmlNode nNode;
                // Query1 must not be empty
                if (!string.IsNullOrWhiteSpace(_Query1))
                {                    
                    // SelectSingleNode takes the first match in document order. An unbound prefix
                    // or an invalid expression throws and ends the step with Fail, even if earlier
                    // results were already stored.
                    nNode = extractedXmlDoc.SelectSingleNode(_Query1, nsMgr);
                    SetResult(nNode, ref _Result1);
                }

                // Later queries run even when Query1 is blank or matched nothing.
                if (!string.IsNullOrWhiteSpace(_Query2))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query2, nsMgr);
                    SetResult(nNode, ref _Result2);
                }

                if (!string.IsNullOrWhiteSpace(_Query3))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query3, nsMgr);
                    SetResult(nNode, ref _Result3);
                }

                if (!string.IsNullOrWhiteSpace(_Query4))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query4, nsMgr);
                    SetResult(nNode, ref _Result4);
                }

                if (!string.IsNullOrWhiteSpace(_Query5))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query5, nsMgr);
                    SetResult(nNode, ref _Result5);
                }

                if (!string.IsNullOrWhiteSpace(_Query6))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query6, nsMgr);
                    SetResult(nNode, ref _Result6);
                }

                if (!string.IsNullOrWhiteSpace(_Query7))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query7, nsMgr);
                    SetResult(nNode, ref _Result7);
                }

                if (!string.IsNullOrWhiteSpace(_Query8))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query8, nsMgr);
                    SetResult(nNode, ref _Result8);
                }

                if (!string.IsNullOrWhiteSpace(_Query9))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query9, nsMgr);
                    SetResult(nNode, ref _Result9);
                }

                if (!string.IsNullOrWhiteSpace(_Query10))
                {
                    
                    nNode = extractedXmlDoc.SelectSingleNode(_Query10, nsMgr);
                    SetResult(nNode, ref _Result10);
                }
            }
			catch (Exception ex1)
			{
				// Results from queries that ran before the failure keep their values.
				RaiseErrorNotification(string.Format("Error processing XML document: {0}", ex1.Message));
				EndStep("Fail");
				return;
			}
			EndStep("Next");
		}

        // Registers each prefixed namespace declaration on the root element, e.g. xmlns:s="urn:x"
        // adds prefix s. A default xmlns="..." attribute has no prefix and is not added, so
        // elements in a default namespace can only be matched through a configured prefix.
        public static XmlNamespaceManager CreateNsMgrFromRoot(XmlDocument doc)
        {
            XmlNamespaceManager nsMgr = new XmlNamespaceManager(doc.NameTable);
            foreach(XmlAttribute attrib in doc.SelectSingleNode("/*").Attributes)
            {
                if (attrib.Prefix == "xmlns")
                {
                    nsMgr.AddNamespace(attrib.LocalName, attrib.Value);
                }
            }
            return nsMgr;
        }

        // Writes the node's text into the referenced backing field. A null node, meaning no match,
        // leaves the field as it was, including any value from an earlier run.
        private void SetResult(XmlNode node, ref string result)
        {
            if (node != null)
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        // An element keeps its markup. For <a><b>1</b></a>, a query for a/b gives
                        // "<b>1</b>", while a query for a/b/text() or for an attribute gives just
                        // the text.
                        result = node.OuterXml;
                        break;
                    case XmlNodeType.Attribute:
                        result = node.InnerText;
                        break;
                    default:
                        result = node.InnerText;
                        break;
                }
            }
        }

        // Write-only input holding the XML text; only BeginStep reads it.
        public string doc { set { _doc = value; } }
		private string _doc;

        // Each Query property is write-only and fills the backing field that BeginStep reads. A
        // blank or whitespace query is skipped.
        [DesignerDisplayName("XPath Query 1")]
		public string Query1 { set { _Query1 = value; } }
		private string _Query1 = null;
		[Optional]
        [DesignerDisplayName("XPath Query 2")]
		public string Query2 { set { _Query2 = value; } }
		private string _Query2 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 3")]
		public string Query3 { set { _Query3 = value; } }
		private string _Query3 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 4")]
		public string Query4 { set { _Query4 = value; } }
		private string _Query4 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 5")]
		public string Query5 { set { _Query5 = value; } }
		private string _Query5 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 6")]
		public string Query6 { set { _Query6 = value; } }
		private string _Query6 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 7")]
		public string Query7 { set { _Query7 = value; } }
		private string _Query7 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 8")]
		public string Query8 { set { _Query8 = value; } }
		private string _Query8 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 9")]
		public string Query9 { set { _Query9 = value; } }
		private string _Query9 = null;
        [Optional]
        [DesignerDisplayName("XPath Query 10")]
		public string Query10 { set { _Query10 = value; } }
		private string _Query10 = null;

        // Result properties are read-only outputs and stay null until their query matches.
        public string Result1 { get { return _Result1; } }
		private string _Result1 = null;
		[Optional]
        public string Result2 { get { return _Result2; } }
		private string _Result2 = null;
        [Optional]        
        public string Result3 { get { return _Result3; } }
		private string _Result3 = null;
        [Optional]        
        public string Result4 { get { return _Result4; } }
		private string _Result4 = null;
        [Optional]        
        public string Result5 { get { return _Result5; } }
		private string _Result5 = null;
        [Optional]        
        public string Result6 { get { return _Result6; } }
		private string _Result6 = null;
        [Optional]        
        public string Result7 { get { return _Result7; } }
		private string _Result7 = null;
        [Optional]        
        public string Result8 { get { return _Result8; } }
		private string _Result8 = null;
        [Optional]        
        public string Result9 { get { return _Result9; } }
		private string _Result9 = null;
        [Optional]        
        public string Result10 { get { return _Result10; } }
		private string _Result10 = null;
        

        // Read only by the exact comparison with "Yes" in BeginStep. Leaving it unset keeps root
        // declarations out of the manager.
        [LegalValues(new string[]
		{
			"Yes"
		})]
        [OptionalAttribute]
        [DesignerDescription("Whether to include the namespaces from the document's root node elements, so that they can be used in the XPath queries.")]
        [DesignerDisplayName("Use Root Node Namespaces")]
        public string UseRootNodeNamespaces
        {
            private get;
            set;
        }

        // Ignored unless NamespaceUri is also non-empty.
        [OptionalAttribute]
        [DesignerDescription("A namespace prefix - use together with Namespace Uri, so that it can be used in XPath queries.")]
        [DesignerDisplayName("Namespace Prefix")]
        public string NamespacePrefix
        {
            private get;
            set;
        }

        [OptionalAttribute]
        [DesignerDescription("A namespace URI - use together with Namespace prefix, so that it can be used in XPath queries.")]
        [DesignerDisplayName("Namespace Uri")]
        public string NamespaceUri
        {
            private get;
            set;
        }
	}
}
