/*
 * Reads a collection control's XML selection of the form /selection/items/Item and exposes either
 * its single key, its item count or the key at a given position. Each step loads the string into
 * an XmlDocument in BeginStep and selects the Item children of the items element. Any exception,
 * whether from malformed XML, a missing items element or a rule the step throws itself, is turned
 * into a trace and the Fail exit. The steps share no state; each parses the selection it was
 * given.
 */
using System;

namespace Fenrorel.StepLibrary
{
    ///<summary>
    ///Responsible for parsing an xml encoded user selection entity so that selection information can be easily 
    ///read within script 
    ///</summary>
    [ReturnCodesAttribute(new string[]{"Next", "Fail"})]
    [DesignerDisplayNameAttribute("Get Single Selection Key")]
    [DesignerDescriptionAttribute("Gets a single selection key from the selection output from a collection control")]
    [DesignerPaletteCategory("Data")] 
    [NonBlocking]
    public class GetSelectionKey : StepBase
    {
        // Set from the designer and parsed only when the step runs.
        string _selection;
        // Stays null until a parse succeeds, and Key reports null as an empty string.
        string _key;

        [DesignerDisplayNameAttribute("Selection from UI")]
        [DesignerDescriptionAttribute("The selection data returned from use of one of the collection controls")]
        public string Selection
        {
            set
            {
                _selection = value;
            }
        }

        [DesignerDisplayNameAttribute("Selection Key")]
        [DesignerDescriptionAttribute("The key value that the user selected")]
        public string Key
        {
            get
            {
                return _key == null ? string.Empty : _key;
            }
        }
                       
        public override void BeginStep()
        {
            bool fail = false;
		    
            /// Parse the selection string and put result where it's needed

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                
                doc.LoadXml(_selection);     
                // If the document has no items element under selection, items is null and the next
                // line throws, which the catch turns into Fail.
                System.Xml.XmlNode items = doc.SelectSingleNode("/selection/items");
                // The relative path matches only direct children named exactly Item,
                // case-sensitively.
                System.Xml.XmlNodeList itemList = items.SelectNodes("Item");
                // Exactly one item is required:
                // <selection><items><Item>42</Item></items></selection> yields key "42", while
                // zero or two items end Fail.
                if (itemList.Count == 0)
                {
                    throw new Exception("No Items in selection");
                }
                else if (itemList.Count > 1)
                {
                    throw new Exception("Multiple Selection Items");
                }
                else
                {
                    /// the only item in the list is the key 
                    _key = itemList.Item(0).InnerText;
                }
            }
            catch(Exception ex)
            {
                // Logs the raw selection and the full exception text, including the stack trace,
                // before ending Fail.
                StepTrace("Exception processing selection data {0}. Exception is: {1}", _selection, ex.ToString());
                fail = true;
            }
            
            EndStep(fail ? "Fail" : "Next");   
        }
    }

    [ReturnCodesAttribute(new string[] { "Next", "Fail" })]
    [DesignerDisplayNameAttribute("Get Number of selections")]
    [DesignerDescriptionAttribute("Gets the number of selections from a collection control")]
    [DesignerPaletteCategory("Data")] 
    [NonBlocking]
    public class GetSelectionCount : StepBase
    {
        string _selection;
        // Stays 0 until a parse succeeds, so Count reads "0" both before a run and after an empty
        // selection.
        int _count;

        [DesignerDisplayNameAttribute("Selection from UI")]
        [DesignerDescriptionAttribute("The selection data returned from use of one of the collection controls")]
        public string Selection
        {
            set
            {
                _selection = value;
            }
        }

        [DesignerDisplayNameAttribute("Selection Count")]
        [DesignerDescriptionAttribute("The number of selections")]
        public string Count
        {
            get
            {
                return Convert.ToString(_count);
            }
        }    

        public override void BeginStep()
        {
            bool fail = false;

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                
                doc.LoadXml(_selection);     
                System.Xml.XmlNode items = doc.SelectSingleNode("/selection/items");
                System.Xml.XmlNodeList itemList = items.SelectNodes("Item");
                // Unlike GetSelectionKey, zero items counts as success here and gives a count of
                // 0.
                _count = itemList.Count;
            }
            catch(Exception ex)
            {
                StepTrace("Exception processing selection data {0}. Exception is: {1}", _selection, ex.ToString());
                fail = true;
            }
            
            EndStep(fail ? "Fail" : "Next"); 
        }       
    }

    [ReturnCodesAttribute(new string[] { "Next", "Fail" })]
    [DesignerDisplayNameAttribute("Get Selection at Index")]
    [DesignerDescriptionAttribute("Gets a selection key at a given index position, used for multiple selections")]
    [DesignerPaletteCategory("Data")]
    public class GetSelectionAtIndex : StepBase
    {
        string _selection;
        // Zero-based position into the Item list.
        int _index;       
        string _key;

        [DesignerDisplayNameAttribute("Selection from UI")]
        [DesignerDescriptionAttribute("The selection data returned from use of one of the collection controls")]
        public string Selection
        {
            set
            {
                _selection = value;
            }
        }

        [DesignerDisplayNameAttribute("Selection Count")]
        [DesignerDescriptionAttribute("The number of selections")]        
        public string Index
        {
            set
            {
                // Text that is not an integer, including null, falls back to 0, the first item;
                // e.g. "2" picks the third item and "x" the first.
                if (Int32.TryParse(value, out _index) == false)
                {
                    // default
                    _index = 0;
                }
            }
        }

        [DesignerDisplayNameAttribute("Selection Key")]
        [DesignerDescriptionAttribute("The key value that the user selected")]
        public string Key
        {
            get
            {
                return _key == null ? string.Empty : _key;
            }
        }
        
        public override void BeginStep()
        {
            bool fail = false;

            try
            {
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                
                doc.LoadXml(_selection);     
                System.Xml.XmlNode items = doc.SelectSingleNode("/selection/items");
                System.Xml.XmlNodeList itemList = items.SelectNodes("Item");
                if (itemList.Count == 0)
                {
                    throw new Exception("No Items in selection");
                }
                else if (_index >= itemList.Count)
                {
                    throw new Exception("index out of range");
                }
                else
                {
                    // InnerText joins all text under the Item, so any nested markup is flattened
                    // into the key.
                    _key = itemList.Item(_index).InnerText;
                }             
            }
            catch (Exception ex)
            {
                StepTrace("Exception processing selection data {0}. Exception is: {1}", _selection, ex.ToString());
                fail = true;
            }

            EndStep(fail ? "Fail" : "Next"); 
        }  
    }
}
