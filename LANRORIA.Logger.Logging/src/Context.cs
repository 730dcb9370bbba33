using System;
using System.Collections;
using System.Threading;

namespace LANRORIA.Logger.Logging
{
	/// <summary>
	/// Where an event was logged from: application, system and user names and the current thread
	/// and process, taken when the context is made, plus named string properties.
	/// </summary>
	public sealed class Context
	{
		private readonly string applicationName;
		private readonly string systemName;
		private readonly string userName;
		private readonly string threadName;
		private readonly int threadId;
		private readonly int processId;
		private readonly ThreadPriority threadPriority;
		private readonly string[] propertyNames;
		private readonly string[] propertyValues;

		/// <summary>
		/// Takes the context of the calling thread, with no properties.
		/// </summary>
		public Context() : this(null)
		{
		}

		/// <summary>
		/// Takes the context of the calling thread. The properties are copied as strings, in the
		/// dictionary's order; null leaves none.
		/// </summary>
		public Context(IDictionary _properties)
		{
			Thread thread = Thread.CurrentThread;

			this.applicationName = AppDomain.CurrentDomain.FriendlyName;
			this.systemName = Environment.MachineName;
			this.userName = Environment.UserName;
			this.threadName = thread.Name;
			this.threadId = thread.ManagedThreadId;
			this.processId = Environment.ProcessId;
			this.threadPriority = thread.Priority;

			int count = _properties == null ? 0 : _properties.Count;
			this.propertyNames = new string[count];
			this.propertyValues = new string[count];
			if (count > 0)
			{
				int i = 0;
				foreach (DictionaryEntry entry in _properties)
				{
					this.propertyNames[i] = Convert.ToString(entry.Key);
					this.propertyValues[i] = entry.Value == null ? null : entry.Value.ToString();
					i++;
				}
			}
		}

		public string ApplicationName
		{
			get { return this.applicationName; }
		}

		public string SystemName
		{
			get { return this.systemName; }
		}

		public string UserName
		{
			get { return this.userName; }
		}

		/// <summary>
		/// Null when the thread has no name.
		/// </summary>
		public string ThreadName
		{
			get { return this.threadName; }
		}

		public int ThreadId
		{
			get { return this.threadId; }
		}

		public int ProcessId
		{
			get { return this.processId; }
		}

		public ThreadPriority ThreadPriority
		{
			get { return this.threadPriority; }
		}

		public int PropertyCount
		{
			get { return this.propertyNames.Length; }
		}

		public string GetPropertyName(int _index)
		{
			return this.propertyNames[_index];
		}

		public string GetProperty(int _index)
		{
			return this.propertyValues[_index];
		}

		/// <summary>
		/// The value of the named property, or null when there is none.
		/// </summary>
		public string GetProperty(string _name)
		{
			int index = Array.IndexOf(this.propertyNames, _name);
			return index < 0 ? null : this.propertyValues[index];
		}
	}
}
