/*
 * Registers this assembly with Windows PowerShell as a snap-in and supplies the name, description
 * and vendor strings the snap-in installer reads; RunInstaller(true) lets the installer utility
 * find this class.
 */
using System.ComponentModel;
using System.Management.Automation;

namespace BelraVel
{
    [RunInstaller(true)]
    public class BelraVelSnapIn : PSSnapIn
    {
        public override string Name
        {
            get { return "BelraVelCmdlets"; }
        }
        public override string Description
        {
            get { return "Registers the CmdLets and Providers in this assembly"; }
        }
        /// <summary>
        /// Resource variants use the "BaseName,ResourceName" form that PSSnapIn expects, with the
        /// text after the comma used as the key.
        /// </summary>
        public override string DescriptionResource
        {
            get { return "BelraVel,Registers the CmdLets and Providers in this assembly"; }
        }
        public override string Vendor
        {
            get { return "Northwind Systems Ltd"; }
        }
        public override string VendorResource
        {
            get { return "BelraVelCmdlets,Northwind Systems Ltd"; }
        }

    }
}
