/*
 * Applies an XSLT stylesheet, given as text, to an XML document, also given as text, and stores
 * the serialized result in OutputDocument. It ends with Next on success. If parsing, loading or
 * transforming throws, it raises an error notification and ends with Fail. BuildParameters gathers
 * up to five name, namespace and value slots into an argument list, and the transform passes that
 * list only when at least one slot was filled.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Fenrorel.StepBase;

namespace Fenrorel.StepLibrary
{
    [DesignerDisplayName("Xslt Transform Step")]
    [DesignerDescription("Translates on xml document to another based on xslt.")]
    [ReturnCodes("Next", "Fail")]
    [DesignerPaletteCategory("Data")]
    public class XsltTransform : StepBase
    {
        public override void BeginStep()
        {
            try
            {
                // Both inputs are parsed before any output is built. Malformed XML or XSLT, or a
                // null input string, therefore reaches the catch and yields Fail with
                // OutputDocument unchanged.
                XDocument inputDoc = XDocument.Parse(this.InputDocument);
                XDocument targetDoc = new XDocument();
                XslCompiledTransform xslt = new XslCompiledTransform();
                xslt.Load(XmlReader.Create(new StringReader(this.XsltDocument)));
                // Disposing the writer completes its content in targetDoc, which is why
                // OutputDocument is read only after the using block.
                using (XmlWriter writer = targetDoc.CreateWriter())
                {
                    XsltArgumentList args;
                    // BuildParameters always creates args; its result only tells whether any slot
                    // was added, and that picks the overload.
                    if (this.BuildParameters(out args) == true)
                    {
                        xslt.Transform(inputDoc.CreateReader(), args, writer);
                    }
                    else
                    {
                        xslt.Transform(inputDoc.CreateReader(), writer);
                    }
                }

                // XDocument.ToString produces indented XML without an XML declaration.
                this.OutputDocument = targetDoc.ToString();
                this.EndStep("Next");
            }
            catch (Exception x)
            {
                // The exception is reported through the notification rather than rethrown, and the
                // step still ends, as Fail.
                this.RaiseErrorNotification(string.Format("Error transforming xml document: {0}", x.Message));
                this.EndStep("Fail");
            }
        }

        /// <summary>
        /// build and xslt Parameter list based on name/value pairs.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        bool BuildParameters(out XsltArgumentList args)
        {
            // A fresh list is built on every call, so nothing carries over between runs. Slots are
            // tried in order 1 to 5; if only slots 2 and 4 are filled, both are added and the
            // result is true.
            args = new XsltArgumentList();
            bool paramsAdded = false;
            // The call is placed before "|| paramsAdded" so it always runs; written the other way
            // round, short-circuiting would skip every pair after the first one added.
            paramsAdded = AddParamIfDefined(args, ParamName1, ParamNs1, ParamValue1) || paramsAdded;
            paramsAdded = AddParamIfDefined(args, ParamName2, ParamNs2, ParamValue2) || paramsAdded;
            paramsAdded = AddParamIfDefined(args, ParamName3, ParamNs3, ParamValue3) || paramsAdded;
            paramsAdded = AddParamIfDefined(args, ParamName4, ParamNs4, ParamValue4) || paramsAdded;
            paramsAdded = AddParamIfDefined(args, ParamName5, ParamNs5, ParamValue5) || paramsAdded;
            return paramsAdded;
        }
        bool AddParamIfDefined(XsltArgumentList args, string name, string ns, string value)
        {
            // A slot is used only when both name and value are non-empty. An empty value drops the
            // slot rather than passing an empty parameter, while an empty namespace alone does
            // not.
            if (string.IsNullOrEmpty(name) == false && string.IsNullOrEmpty(value) == false)
            {
                //allow ns param to be null, treat as string.empty
                if (ns == null)
                {
                    ns = string.Empty;
                }
                this.StepTrace(string.Format("param: {0}, {1}, {2}", name, ns, value));
                // AddParam throws when the same name and namespace are added twice, for example
                // when two slots both use "lang" with no namespace. That exception reaches
                // BeginStep's catch and fails the step.
                args.AddParam(name,ns,value);
                return true;
            }
            else
            {
                return false;
            }
        }



        /// <summary>
        /// XsltDocument and InputDocument can be set from outside but read only inside the class.
        /// OutputDocument is the reverse and is set only by BeginStep.
        /// </summary>
        [MutiLineText]
        [DesignerDisplayName("Xslt Transform document")]
        [DesignerDescription("The xslt transformation document.")]
        public string XsltDocument { private get; set; }

        [MutiLineText]
        [DesignerDisplayName("Xml input document")]
        [DesignerDescription("The Xml input document.")]
        public string InputDocument { private get; set; }

        [DesignerDisplayName("Xml output document")]
        [DesignerDescription("The Xml output document.")]
        public string OutputDocument { get; private set; }

        /// <summary>
        /// The five Name, Ns and Value sets are read only by BuildParameters, and their slot number
        /// fixes the order in which parameters are added.
        /// </summary>
        [OptionalAttribute]
        [DesignerDisplayName("Parameter Name 1")]
        public string ParamName1 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Namespace 1")]
        public string ParamNs1 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Value 1")]
        public string ParamValue1 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Name 2")]
        public string ParamName2 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Namespace 2")]
        public string ParamNs2 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Value 2")]
        public string ParamValue2 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Name 3")]
        public string ParamName3 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Namespace 3")]
        public string ParamNs3 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Value 3")]
        public string ParamValue3 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Name 4")]
        public string ParamName4 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Namespace 4")]
        public string ParamNs4 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Value 4")]
        public string ParamValue4 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Name 5")]
        public string ParamName5 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Namespace 5")]
        public string ParamNs5 { private get; set; }

        [OptionalAttribute]
        [DesignerDisplayName("Parameter Value 5")]
        public string ParamValue5 { private get; set; }

    }
}
