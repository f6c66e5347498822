using System.IO;

namespace Fenrorel.StepLibrary
{
    /// <summary>
    /// This is the shared base for the file steps. A relative FileName is resolved under the local
    /// scripts location.
    /// </summary>
    [Internal]
    public abstract class TextFileBase : StepBase
    {
        [DesignerDisplayName("File name")]
        [DesignerDescription("The file path where the file exists. If a relative file path, the file will be accessed from a script directory. Also accepts absolute file paths.")]
        public string FileName { protected get; set; }

        /// <summary>
        /// Use this to force a subscript to access a file in the main script directory.
        /// Only applicable when the File name is a relative file path. Defaults to No.
        /// When this is set to Yes, the relative File name is always appended to the script path of the main script.
        /// Otherwise the relative File name is appended to the path of the current script.
        /// </summary>
        [DesignerDisplayName("Use Script Root")]
        [DesignerDescription("Use this to force a subscript to access a file in the main script directory." +
             "\r\nOnly applicable when the File name is a relative file path. Defaults to No." +
             "\r\nWhen this is set to Yes, the relative File name is always appended to the script path of the main script." +
             "\r\nOtherwise the relative File name is appended to the path of the current script.")]
        [Optional]
        [LegalValuesAttribute("Yes", "No")]
        public string UseScriptRoot { private get; set; }

        /// <summary>
        /// Creates a local file path to the file by combining the script path with FileName
        /// </summary>
        /// <param name="resultFileName">the resulting file path</param>
        /// <returns>true if the path could be built</returns>
        protected bool CreateRelativeFilePath(out string resultFileName)
        {
            // Get the directory of the scripts.
            var scriptsUri = this.Scripter.ScriptsLocation;
            // Only a file URI has a local path to combine with, so any other scripts location
            // fails.
            if (!scriptsUri.IsFile)
            {
                this.StepTrace(string.Format("Step doesn't support remote scripts location {0}.", scriptsUri));
                resultFileName = string.Empty;
                return false;
            }

            // Script location that looks like this: mainScriptDirectory|currentScriptDirectory
            var parts = this.ScriptLocation.Split('|');
            // The step expects exactly one '|' in the script location; any other shape stops path
            // building.
            if (parts.Length != 2)
            {
                this.StepTrace("Step out of date - Scripter.ScriptLocation format has changed.");
                resultFileName = string.Empty;
                return false;
            }

            string root;
            // Only the exact value "Yes" selects the main script's directory; any other value, or
            // none, uses the current script's directory.
            if (!string.IsNullOrEmpty(UseScriptRoot) && UseScriptRoot == "Yes")
            {
                root = Path.Combine(scriptsUri.LocalPath, parts[0]);
                resultFileName = Path.Combine(root, this.FileName);
                return true;
            }

            // Get the path of the currently executing script.
            var currentScriptPath = parts[1];
            // parts[1] names the script file itself, so its directory is taken. For example,
            // "sub/a.xml" resolves to "<scripts>/sub/<FileName>".
            var currentRelativePath = Path.GetDirectoryName(currentScriptPath);
            var currentAbsolutePath = Path.Combine(scriptsUri.LocalPath, currentRelativePath);

            resultFileName = Path.Combine(currentAbsolutePath, this.FileName);
            return true;
        }
    }
}
