
using System.IO.Ports;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.ComponentModel;

namespace OmgPowerShell
{
	/// <summary>
	/// Provides the functionality of OmgPowershellSnapIn.
	/// </summary>
	/// <remarks>
	/// This class is a basic implementation of <c>PSSnapIn</c>
	/// and relies on the base class to implement most of the
	/// functionality.
	/// </remarks>
	[RunInstaller(true)]
	public class OmgPowershellSnapIn : PSSnapIn
	{
		/// <summary>
		/// Name of the Windows PowerShell snap-in.
		/// </summary>
		public override string Name
		{
			get
			{
				// This name is what Add-PSSnapin takes, so changing it breaks existing scripts and
				// profiles.
				return "OmgPowerShellCmdlets";
			}
		}

		/// <summary>
		/// Vendor for the snap-in
		/// </summary> 
		public override string Vendor
		{
			get { return "Priroza electronic AG"; }
		}

		/// <summary>
		/// Resource description of the vendor
		/// </summary> 
		public override string VendorResource
		{
			// The resource string format is "<base name>,<text>"; the part before the comma names
			// the resource base.
			get { return "OmgPowerShellCmdlets,Priroza electronic AG"; }
		}
		
		/// <summary>
		/// Description of snap-in
		/// </summary>
		public override string Description
		{
			get { return "Registers the CmdLets and Providers in this assembly"; } 
		}
		
		/// <summary>
		/// Resource description of snap-in
		/// </summary>
		public override string DescriptionResource
		{
			get { return "OmgPowershell,Registers the CmdLets and Providers in this assembly"; } 
		} 
	}
}
