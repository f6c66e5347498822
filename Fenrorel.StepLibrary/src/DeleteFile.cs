/*
 * Deletes a file as a workflow step: a rooted FileName is used as given, a relative one is
 * resolved by the base class, and the step ends with Fail if that or the delete fails, otherwise
 * Next.
 */
using System;
using System.IO;

namespace Fenrorel.StepLibrary
{
    [DesignerPaletteCategory("File")]
    [DesignerDisplayName("Delete File")]
    [DesignerDescription("Delete file from the file system.")]
    [ReturnCodes("Next", "Fail")]
    [RunAsync]
    public class DeleteFile : TextFileBase
    {
        public DeleteFile()
        {
            this.FileName = string.Empty;
        }

        public override void BeginStep()
        {
            var errOccurred = false;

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

            try
            {
                // File.Delete does not throw for an absent file, so that case still ends with
                // Next.
                File.Delete(filePath);
            }
            catch (Exception fe)
            {
                this.StepTrace("File delete error: {0}", fe.Message);
                errOccurred = true;
            }

            this.EndStep(errOccurred ? "Fail" : "Next");
        }
    }
}
