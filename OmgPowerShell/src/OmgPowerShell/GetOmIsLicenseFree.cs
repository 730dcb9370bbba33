/*
 * Reports whether the gateway is running without a license. It runs the shell command i2cinfo -l
 * over the shared omg connection and writes one bool to the pipeline.
 */
#region

using System.Management.Automation;
using OmgPowerShell;

#endregion

namespace OmgPowerShell
{
    [Cmdlet(VerbsCommon.Get, "OmIsLicenseFree")]
    public class GetOmIsLicenseFree : OmgGetCmdlet
    {
        public override void Run()
        {
            var infres = omg.DoCmd("i2cinfo -l");
            object retval = false;
            try
            {
                if (infres.Count > 0)
                {
                    foreach (var res in infres)
                    {
                        // Both sides are uppercased, so the match ignores case. The first matching
                        // line sets the result to true, and the rest are not checked.
                        if (res.ToUpper().Contains("without license".ToUpper()))
                        {
                            retval = true;
                            break;
                        }
                    }
                }
                else
                {
                    retval = false;
                }
            }
            catch
            {
                retval = false;
            }
            WriteObject(retval);
        }
    }
}
