/*
 * Only records a subscript's file name and interface version in write-only properties. BeginStep
 * does nothing and, unlike the other steps here, does not call EndStep, so the step itself never
 * chooses a return code.
 */
namespace Fenrorel.StepLibrary
{
    [SubScript]
    [DesignerPaletteCategory("Script Flow")]
    [DesignerDisplayName("Use subscript")]
    [DesignerDescription("Allows this script to refer to another script.")]
    [NonBlocking]
    public class SubScriptStep : StepBase
    {
        #region Parameters

        private string _FileName;

        [DesignerDisplayName("File Name")]
        [DesignerDescription("The full path and name of the secondary subscript.")]
        public string FileName
        {
            set { this._FileName = value; }
        }

        private string _version;

        [DesignerDisplayName("Subscript Version")]
        [DesignerDescription("Uniquely identifies the version of the subscript.")]
        public string InterfaceVersion
        {
            set { this._version = value; }
        }

        #endregion

        public override void BeginStep()
        {
            // NO OP
        }
    }
}
