/*
 * Holds the settings of one SMS gateway as a bindable model: its identity, name, network address,
 * login, keys, timeout and status flags. Every setter stores a value only when it differs from the
 * current one and then raises PropertyChanged, so bound views refresh only on real changes.
 * DisplayName is computed from Name and Identity, so the setters of both also announce
 * DisplayName. Equality and hashing depend only on Identity, compared without regard to case.
 * Clone and ToStringFull both go through JsonSerializerHelper, so a copy or dump carries whatever
 * that helper writes out.
 */
using System;
using System.Security;
using System.Windows;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model
{
    /// <summary>
    /// SMS Gateway
    /// </summary>
    public class Gateway : IDisposable, INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Raised by every property setter with the property's name; the name string must match the
        /// property exactly or WPF bindings will not pick up the change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // Without subscribers the event is null, so the check avoids a null call when nothing
            // is bound.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Forwards to the protected overload with true; subclasses release their own resources by
        /// overriding Dispose(bool), which does nothing here because this class holds no disposable
        /// members.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        #endregion

        #region Properties

        private string m_sIdentity;
        /// <summary>
        /// PhoneNumber
        /// </summary>
        public string Identity
        {
            get
            {
                return this.m_sIdentity;
            }
            set
            {
                // String != compares by value and is case-sensitive, so changing only the letter
                // case still counts as a change and raises the events.
                if (value != this.m_sIdentity)
                {
                    this.m_sIdentity = value;
                    this.OnPropertyChanged("Identity");
                    // DisplayName is derived from Identity, so bindings on it must be told to
                    // re-read as well.
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        private string m_sName;
        /// <summary>
        /// Name of gateway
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
                    // Name decides whether DisplayName shows "Name (Identity)" or Identity alone,
                    // so DisplayName is announced too.
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        private string m_sIPAddress;
        /// <summary>
        /// IP Address
        /// </summary>
        public string IPAddress
        {
            get
            {
                return this.m_sIPAddress;
            }
            set
            {
                if (value != this.m_sIPAddress)
                {
                    this.m_sIPAddress = value;
                    this.OnPropertyChanged("IPAddress");
                }
            }
        }

        private bool m_bSSH;
        /// <summary>
        /// SSH
        /// </summary>
        public bool SSH
        {
            get
            {
                return this.m_bSSH;
            }
            set
            {
                if (value != this.m_bSSH)
                {
                    this.m_bSSH = value;
                    this.OnPropertyChanged("SSH");
                }
            }
        }

        private string m_sUser;
        /// <summary>
        /// User name
        /// </summary>
        public string User
        {
            get
            {
                return this.m_sUser;
            }
            set
            {
                if (value != this.m_sUser)
                {
                    this.m_sUser = value;
                    this.OnPropertyChanged("User");
                }
            }
        }

        private string m_sPassword;
        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get
            {
                return this.m_sPassword;
            }
            set
            {
                if (value != this.m_sPassword)
                {
                    this.m_sPassword = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        /// <summary>
        /// Default of 5 * 1000 = 5000 ms, i.e. five seconds, applies until a setter or
        /// deserialization replaces it.
        /// </summary>
        private int m_iConnectionTimeout = 5 * 1000;
        /// <summary>
        /// Timeout for connection (in ms)
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                return this.m_iConnectionTimeout;
            }
            set
            {
                if (value != this.m_iConnectionTimeout)
                {
                    this.m_iConnectionTimeout = value;
                    this.OnPropertyChanged("ConnectionTimeout");
                }
            }
        }

        private string m_sPublicGateKey;
        /// <summary>
        /// Public gateway key 
        /// </summary>
        public string PublicGateKey
        {
            get
            {
                return this.m_sPublicGateKey;
            }
            set
            {
                if (value != this.m_sPublicGateKey)
                {
                    this.m_sPublicGateKey = value;
                    this.OnPropertyChanged("PublicGateKey");
                }
            }
        }

        private string m_sPublicClientKey;
        /// <summary>
        /// Public client key
        /// </summary>
        public string PublicClientKey
        {
            get
            {
                return this.m_sPublicClientKey;
            }
            set
            {
                if (value != this.m_sPublicClientKey)
                {
                    this.m_sPublicClientKey = value;
                    this.OnPropertyChanged("PublicClientKey");
                }
            }
        }

        private string m_sPrivateClientKey;
        /// <summary>
        /// Private client key
        /// </summary>
        public string PrivateClientKey
        {
            get
            {
                return this.m_sPrivateClientKey;
            }
            set
            {
                if (value != this.m_sPrivateClientKey)
                {
                    this.m_sPrivateClientKey = value;
                    this.OnPropertyChanged("PrivateClientKey");
                }
            }
        }

        private string m_sSSHClientKey;
        /// <summary>
        /// SSH client key
        /// </summary>
        public string SSHClientKey
        {
            get
            {
                return this.m_sSSHClientKey;
            }
            set
            {
                if (value != this.m_sSSHClientKey)
                {
                    this.m_sSSHClientKey = value;
                    this.OnPropertyChanged("SSHClientKey");
                }
            }
        }

        private bool m_bEnabled;
        /// <summary>
        /// Gateway enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.m_bEnabled;
            }
            set
            {
                if (value != this.m_bEnabled)
                {
                    this.m_bEnabled = value;
                    this.OnPropertyChanged("Enabled");
                }
            }
        }

        private bool m_bDeactivatedByLicense;
        /// <summary>
        /// Deactivated by license
        /// </summary>
        [IgnoreDataMember]
        public bool DeactivatedByLicense
        {
            get
            {
                return this.m_bDeactivatedByLicense;
            }
            set
            {
                if (value != this.m_bDeactivatedByLicense)
                {
                    this.m_bDeactivatedByLicense = value;
                    this.OnPropertyChanged("DeactivatedByLicense");
                }
            }
        }

        private string m_sVersion;
        /// <summary>
        /// Gateway version
        /// </summary>
        [IgnoreDataMember]
        public string Version
        {
            get
            {
                return this.m_sVersion;
            }
            set
            {
                if (value != this.m_sVersion)
                {
                    this.m_sVersion = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }

        private string m_sChannels;
        /// <summary>
        /// Gateway channels
        /// </summary>
        [IgnoreDataMember]
        public string Channels
        {
            get
            {
                return this.m_sChannels;
            }
            set
            {
                if (value != this.m_sChannels)
                {
                    this.m_sChannels = value;
                    this.OnPropertyChanged("Channels");
                }
            }
        }

        private string m_sDisplayName;
        /// <summary>
        /// Get the gateway label to display
        /// </summary>
        [IgnoreDataMember]
        public string DisplayName
        {
            get
            {
                // A null, empty or whitespace-only Name falls back to Identity alone; for example
                // Name "GW1" and Identity "A" give "GW1 (A)", while Name " " and Identity "A" give
                // "A".
                if (!string.IsNullOrWhiteSpace(this.Name))
                    return string.Format("{0} ({1})", this.Name, this.Identity);
                return this.Identity;
            }
            set
            {
                // The getter never reads the stored field, so whatever is assigned here does not
                // change the text the getter returns; it only raises the change event.
                if (value != this.m_sDisplayName)
                {
                    this.m_sDisplayName = value;
                    this.OnPropertyChanged("DisplayName");
                }
            }
        }

        #endregion

        #region Object

        /// <summary>
        /// Hashes Identity case-insensitively under the current culture, matching the
        /// case-insensitive comparison in Equals. A blank Identity hashes to 0, as blank Identities
        /// may be equal. Identity is mutable, so changing it while the gateway is a dictionary key
        /// or set member changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            if (!string.IsNullOrWhiteSpace(this.Identity))
                return StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Identity);
            return 0;
        }

        public override bool Equals(object obj)
        {
            // For any Gateway argument, equality is a case-insensitive comparison of Identity
            // under the current culture, so "a" and "A" are equal. Two null Identities compare
            // equal, but null and "" do not. Anything else, including null, falls through to
            // reference equality and is therefore unequal.
            if ((obj != null) && (obj is Gateway))
                return string.Compare(this.Identity, (obj as Gateway).Identity, true) == 0;
            return base.Equals(obj);
        }

        public override string ToString()
        {
            // Gives a short one-line form such as Identity='A', Name='GW1', Enabled='True';
            // ToStringFull below gives the whole serialized object instead.
            return string.Format("Identity='{0}', Name='{1}', Enabled='{2}'", this.Identity, this.Name, this.Enabled);
        }

        public string ToStringFull()
        {
            // Produces the complete JSON text of this gateway from JsonSerializerHelper, covering
            // more fields than ToString.
            return JsonSerializerHelper.JsonSerialize(this);
        }

        #endregion

        #region IClonable Members

        public object Clone()
        {
            // Builds the copy by serializing this gateway to JSON and deserializing the result
            // into a new Gateway, so the copy is a separate object rather than the same reference,
            // and holds only the values that survive that round trip.
            return JsonSerializerHelper.JsonDeserialize<Gateway>(JsonSerializerHelper.JsonSerialize(this));
        }

        #endregion
    }
}
