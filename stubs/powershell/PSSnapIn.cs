// Stands in for System.Management.Automation.PSSnapIn, the Windows PowerShell snap-in base class
// that PowerShell 7 no longer has (PowerShell 7 loads modules). Only the members that the
// snap-ins override are here, so that their classes compile; nothing registers them.
// Compiled into each cmdlet project that holds a snap-in (BelraVel, OmgPowerShell).

namespace System.Management.Automation
{
	public abstract class PSSnapIn
	{
		public abstract string Name { get; }

		public abstract string Vendor { get; }

		public virtual string VendorResource
		{
			get { return null; }
		}

		public abstract string Description { get; }

		public virtual string DescriptionResource
		{
			get { return null; }
		}
	}
}
