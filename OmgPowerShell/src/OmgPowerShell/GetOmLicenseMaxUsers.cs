/*
 * Reads the MaxUsers value of a license through omg.LicInfo as an int and writes it to the
 * pipeline. Path, File and TagModuleCode choose the license. It writes 0 when nothing usable comes
 * back.
 */
#region

using System.Management.Automation;

#endregion

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmLicenseMaxUsers")]
    public class GetOmLicenseMaxUsers : OmgGetCmdlet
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
            var result = omg.LicInfo("-1", "-1", Path, File, "int", TagModuleCode, "MaxUsers");
            try
            {
                if (result != null)
                {
                    var answer = result.ToArray();

                    // Exactly one answer line is expected. Zero lines or several lines give 0.
                    if (answer.Length == 1)
                    {
                        // For example, an answer of "25" writes 25. Non-numeric text, or a value
                        // beyond Int32, throws, and the catch writes 0. So a real limit of 0 and a
                        // failed read look the same.
                        var maxUsers = int.Parse(answer[0]);
                        WriteObject(maxUsers);
                    }
                    else
                    {
                        WriteObject(0);
                    }
                }
                else
                {
                    WriteObject(0);
                }
            }
            catch
            {
                WriteObject(0);
            }
        }
    }
}
