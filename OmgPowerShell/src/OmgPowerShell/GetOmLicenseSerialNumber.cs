/*
 * Reads the SerialNumber field of a license file through omg.LicInfo as an int and writes it. A
 * missing, multi-line or unparseable answer gives 0. Unlike the other license cmdlets, it takes no
 * tag module code and passes "0" in its place.
 */
#region

using System.Management.Automation;

#endregion

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmLicenseSerialNumber")]
    public class GetOmLicenseSerialNumber : OmgGetCmdlet
    {
        [Parameter(Position = 1, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Path to the license directory")]
        [ValidateNotNullOrEmpty]
        public string Path { get; set; } = "/data/";

        [Parameter(Position = 2, Mandatory = false, ValueFromPipelineByPropertyName = true,
            HelpMessage = "Search string of the license file")]
        [ValidateNotNullOrEmpty]
        public string File { get; set; } = "";

        public override void Run()
        {
            var result = omg.LicInfo("-1", "-1", Path, File, "int", "0", "SerialNumber");
            try
            {
                if (result != null)
                {
                    var answer = result.ToArray();

                    if (answer.Length == 1)
                    {
                        // int.Parse throws on text with letters or on values beyond Int32 range,
                        // and the catch then writes 0.
                        var serialNumber = int.Parse(answer[0]);
                        WriteObject(serialNumber);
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
