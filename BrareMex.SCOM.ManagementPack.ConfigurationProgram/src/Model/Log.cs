/*
 * Holds the description of one log entry as a bindable model: its name, path, display name, group,
 * date and type. Each setter stores a new value only when it differs from the current one and then
 * raises PropertyChanged under the property's own name. Unlike a derived label, DisplayName here
 * is a plain stored value. Clone makes a copy by a JSON round trip through JsonSerializerHelper.
 * Equality is not overridden, so two Log objects are equal only when they are the same reference.
 */
using System;
using System.Security;
using System.ComponentModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model
{
	/// <summary>
	/// Describe a log.
	/// </summary>
    public class Log : IDisposable, INotifyPropertyChanged, ICloneable
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Forwards to Dispose(true); the protected overload is an empty hook for subclasses.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        #endregion

        #region IClonable Members

        public object Clone()
        {
            // The copy is a new Log built from the serialized text, so later edits to one do not
            // change the other.
            return JsonSerializerHelper.JsonDeserialize<Log>(JsonSerializerHelper.JsonSerialize(this));
        }

        #endregion

        #region Properties

        private string m_sName;
		/// <summary>
		/// Name of log
		/// </summary>
		public string Name 
		{
			get 
			{
				return this.m_sName;
			}
			set 
			{
				if (value != this.m_sName)
				{
					this.m_sName = value;
					this.OnPropertyChanged("Name");
				}
			}
		}

		
		private string m_sPath;
		/// <summary>
		/// Path of log
		/// </summary>
		public string Path 
		{
			get 
			{
				return this.m_sPath;
			}
			set 
			{
				if (value != this.m_sPath)
				{
					this.m_sPath = value;
					this.OnPropertyChanged("Path");
				}
			}
		}

		
		private string m_sDisplayName;
		/// <summary>
		/// Display name of log
		/// </summary>
		public string DisplayName 
		{
			get 
			{
				return this.m_sDisplayName;
			}
			set 
			{
				if (value != this.m_sDisplayName)
				{
					this.m_sDisplayName = value;
					this.OnPropertyChanged("DisplayName");
				}
			}
		}

		
		private string m_sGroupName;
		/// <summary>
		/// Name of group of log
		/// </summary>
		public string GroupName 
		{
			get 
			{
				return this.m_sGroupName;
			}
			set 
			{
				if (value != this.m_sGroupName)
				{
					this.m_sGroupName = value;
					this.OnPropertyChanged("GroupName");
				}
			}
		}

		
		private DateTime m_dtDate;
		/// <summary>
		/// Date of log
		/// </summary>
		public DateTime Date 
		{
			get 
			{
				return this.m_dtDate;
			}
			set 
			{
				// DateTime != compares ticks, so any difference, even a fraction of a second,
				// raises Date.
				if (value != this.m_dtDate)
				{
					this.m_dtDate = value;
					this.OnPropertyChanged("Date");
				}
			}
		}

		
		private LogType m_eLogType;
		/// <summary>
		/// Type of log
		/// </summary>
		public LogType LogType
		{
			get 
			{
				return this.m_eLogType;
			}
			set 
			{
				// Enum values are compared by their underlying number, so reassigning the same
				// LogType raises nothing.
				if (value != this.m_eLogType)
				{
					this.m_eLogType = value;
					this.OnPropertyChanged("LogType");
				}
			}
		}

		
		#endregion
    }
}
