// Stands in for the Windows registry as seen through Microsoft.Win32.Registry, which works only on
// Windows. Compiled into OmgPowerShell only when not building on Windows; only the member that OmgPowerShell calls
// (Export-OmZmqKeys writes). The values live in a text file that other programs can read: the
// file named by the environment variable BRAREMEX_REGISTRY, else
// ~/.local/share/BrareMex/registry. Its lines are "[KEY]" (the full key name, e.g.
// HKEY_LOCAL_MACHINE\SOFTWARE\Priroza\SBA) followed by that key's "name=value" lines; names and
// keys are matched without regard to case, as in the registry, and values are kept as strings (a
// backslash and a line break in a value are written as \\ and \n).

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Win32
{
	internal static class Registry
	{
		public const string FileVariable = "BRAREMEX_REGISTRY";

		private static readonly object sync = new object();

		private static string FilePath()
		{
			string path = Environment.GetEnvironmentVariable(FileVariable);
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BrareMex", "registry");
			}
			return path;
		}

		// Every key of the file with its values.
		private static Dictionary<string, Dictionary<string, string>> Load(string path)
		{
			Dictionary<string, Dictionary<string, string>> keys = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
			if (!File.Exists(path))
			{
				return keys;
			}
			Dictionary<string, string> values = null;
			foreach (string line in File.ReadAllLines(path))
			{
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					string name = line.Substring(1, line.Length - 2);
					if (!keys.TryGetValue(name, out values))
					{
						keys[name] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					}
				}
				else if (values != null && line.IndexOf('=') > 0)
				{
					int eq = line.IndexOf('=');
					values[line.Substring(0, eq)] = Unescape(line.Substring(eq + 1));
				}
			}
			return keys;
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					i++;
					sb.Append(s[i] == 'n' ? '\n' : s[i]);
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Sets the value of a key, making the key when it is missing.
		/// </summary>
		public static void SetValue(string keyName, string valueName, object value)
		{
			lock (sync)
			{
				string path = FilePath();
				Dictionary<string, Dictionary<string, string>> keys = Load(path);
				Dictionary<string, string> values;
				if (!keys.TryGetValue(keyName, out values))
				{
					keys[keyName] = values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				}
				values[valueName ?? ""] = Convert.ToString(value);
				StringBuilder sb = new StringBuilder();
				foreach (KeyValuePair<string, Dictionary<string, string>> key in keys)
				{
					sb.Append('[').Append(key.Key).Append("]\n");
					foreach (KeyValuePair<string, string> v in key.Value)
					{
						sb.Append(v.Key).Append('=').Append(v.Value.Replace("\\", "\\\\").Replace("\n", "\\n")).Append('\n');
					}
				}
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				string tmp = path + "." + Environment.ProcessId + ".tmp";
				File.WriteAllText(tmp, sb.ToString());
				File.Move(tmp, path, true);
			}
		}
	}
}
