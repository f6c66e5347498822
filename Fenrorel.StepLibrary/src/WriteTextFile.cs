/*
 * Writes the Contents input to a file as a workflow step, resolving the path like the other file
 * steps and ending with Next when the write completes or Fail when the path or the write fails.
 */
using System;
using System.IO;
using System.Text;

namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("File")]
    [DesignerDisplayName("Write Text File")]
    [DesignerDescription("Write text to a file.")]
    [ReturnCodes("Next", "Fail")]
    [RunAsync]
    public class WriteTextFile : TextFileBase
    {
        public WriteTextFile()
        {
            this.FileName = string.Empty;
        }

        public override void BeginStep()
        {
            var filePath = string.Empty;

            if (Path.IsPathRooted(this.FileName))
            {
                filePath = this.FileName;
            }
            else
            {
                if (!CreateRelativeFilePath(out filePath))
                {
                    this.EndStep("Fail");
                    return;
                }
            }

            // Null contents are written as an empty string, so the file is still created or
            // emptied.
            if (this.Contents == null)
            {
                this.Contents = string.Empty;
            }

            if (this.WriteFileContents(filePath, this.Contents))
            {
                this.EndStep("Next");
            }
            else
            {
                this.EndStep("Fail");
            }
        }

        private bool WriteFileContents(string filePath, string s)
        {
            try
            {
                // FileMode.Create replaces any existing file and FileShare.None blocks other opens
                // meanwhile; a missing directory or a locked file throws and ends with Fail.
                using (var fs = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // Encoding.UTF8 makes the writer emit a byte order mark ahead of the text.
                    var sw = new StreamWriter(fs, Encoding.UTF8);
                    sw.Write(s);
                    sw.Flush();
                    fs.Close();
                    this.StepTrace("Wrote {0} bytes to {1}", s.Length, filePath);
                }
            }
            catch (Exception fe)
            {
                this.StepTrace("File error: {0}", fe.Message);
                return false;
            }

            return true;
        }

        [DesignerDisplayName("File Contents")]
        [DesignerDescription("The contents to write to the file.")]
        public string Contents { private get; set; }
    }
}
