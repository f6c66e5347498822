/*
 * Reads a whole text file into the Contents output as a workflow step. BeginStep resolves the path
 * the same way as the other file steps, and ReadFileContents enforces a size cap, decodes the text
 * and traces any failure. Its boolean result chooses Next or Fail.
 */
using System;
using System.IO;
using System.Text;

namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("File")]
    [DesignerDisplayName("Read Text File")]
    [DesignerDescription("Reads the contents of a text file.")]
    [ReturnCodes("Next", "Fail")]
    [RunAsync]
    public class ReadTextFile : TextFileBase
    {
        public ReadTextFile()
        {
            this.FileName = string.Empty;
            this.Contents = string.Empty;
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

            var s = string.Empty;
            if (this.ReadFileContents(filePath, out s))
            {
                // Contents changes only on success; after a Fail it keeps the value it had before
                // this run.
                this.Contents = s;
                this.EndStep("Next");
            }
            else
            {
                this.EndStep("Fail");
            }
        }

        private bool ReadFileContents(string filePath, out string s)
        {
            s = string.Empty;

            try
            {
                var fi = new FileInfo(filePath);
                // The cap is in bytes on disk: a 65535 byte file is read, a 65536 byte one fails.
                if (fi.Length > 65535)
                {
                    this.StepTrace(string.Format("File {0} exceeds maximum 64K size imit", filePath));
                    return false;
                }

                using (var fs = fi.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // UTF-8 is the default, but a byte order mark at the start of the file
                    // overrides it.
                    var sr = new StreamReader(fs, Encoding.UTF8, true);
                    s = sr.ReadToEnd();
                }
            }
            catch (FileNotFoundException)
            {
                this.StepTrace(string.Format("File not found - {0}", filePath));
                return false;
            }
            catch (Exception fe)
            {
                this.StepTrace(string.Format("File error: {0}", fe.Message));
                return false;
            }

            return true;
        }

        [DesignerDisplayName("File Contents")]
        [DesignerDescription("The contents after reading the file.")]
        public string Contents { get; private set; }
    }
}
