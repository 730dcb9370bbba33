/*
 * Captures the file path, file version and assembly version of the assembly that called the
 * constructor, and formats all three as one line in ToString.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace TalvoBex
{
	public class CmdletInfo
	{
		public string Path { get; private set; }

		public string FileVersion { get; private set; }

		public Version AssemblyVersion { get; private set; }

		public CmdletInfo()
		{
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			string location = callingAssembly.Location;
			Path = location;
			// If reading the version info fails, the error is swallowed and FileVersion stays
			// null, while Path and AssemblyVersion are still set.
			try
			{
				FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(location);
				FileVersion = versionInfo.FileVersion;
			}
			catch
			{
			}
			AssemblyVersion = callingAssembly.GetName().Version;
		}

		public override string ToString()
		{
			return string.Format("Path:'{0}', FileVersion: '{1}', AssemblyVersion:'{2}'", Path, FileVersion, AssemblyVersion.ToString());
		}
	}
}
