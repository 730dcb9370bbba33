/*
 * Asks the license data, through omg.LicInfo, whether the Enable field is set for a tag module
 * code, and writes the answer as one bool. Path and File choose which license file is read, and
 * TagModuleCode defaults to "0".
 */
#region

using System.Management.Automation;

#endregion

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmLicenseEnabled")]
    public class GetOmLicenseEnabled : OmgGetCmdlet
    {
        [Parameter(Position = 1, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Tag moduletag code")]
        [ValidateNotNullOrEmpty]
        public string TagModuleCode { get; set; } = "0";

        [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Path to the license directory")]
        [ValidateNotNullOrEmpty]
        public string Path { get; set; } = "/data/";

        [Parameter(Position = 3, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Search string of the license file")]
        [ValidateNotNullOrEmpty]
        public string File { get; set; } = "";

        public override void Run()
        {
            var result = omg.LicInfo("-1", "-1", Path, File, "bool", TagModuleCode, "Enable");
            try
            {
                if (result != null)
                {
                    var answer = result.ToArray();

                    // Only a single-line answer is read. No answer, or an answer of several lines,
                    // both give false.
                    if (answer.Length == 1)
                    {
                        if (answer[0] == "1")
                        {
                            WriteObject(true);
                        }
                        else if (answer[0] == "0")
                        {
                            WriteObject(false);
                        }
                        else
                        {
                            // Text other than "1" or "0" goes to bool.Parse, which accepts True or
                            // False in any case. Any other text throws a FormatException.
                            var bAnswer = bool.Parse(answer[0]);
                            WriteObject(bAnswer);
                        }
                    }
                    else
                    {
                        WriteObject(false);
                    }
                }
                else
                {
                    WriteObject(false);
                }
            }
            catch
            {
                // On a parse failure the raw answer lines are written instead of a bool, so
                // callers can get a string array from this cmdlet.
                WriteObject(result.ToArray());
            }
        }
    }
}
