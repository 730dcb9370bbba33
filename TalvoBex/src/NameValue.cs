/*
 * A mutable pair of name and value strings, plus a plain list type for holding such pairs.
 */
using System.Collections.Generic;

namespace TalvoBex
{
	public class NameValue
	{
		private string m_name;

		private string m_value;

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		public NameValue(string nam, string val)
		{
			m_name = nam;
			m_value = val;
		}

		/// <summary>
		/// Formats as name=value, so Name "port" and Value "80" give "port=80"; a null part prints
		/// as empty.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}={1}", m_name, m_value);
		}
	}
	public class NameValueList : List<NameValue>
	{

	}
}
