namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Diagnostics;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;

    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Each name constant matches its property name and is passed to RaisePropertyChanged. If a
        /// property is renamed, its constant must be changed to match, or the bindings will no
        /// longer update.
        /// </summary>
        public const string TitlePropertyName = "Title";
        private string _title;

        public const string DescriptionPropertyName = "Description";
        private string _desc;


        public const string CompanyPropertyName = "Company";
        private string _company;


        public const string CopyrightPropertyName = "Copyright";
        private string _copyright;


        public const string TrademarkPropertyName = "Trademark";
        private string _trademark;

        public const string VersionPropertyName = "Version";
        private string _version;

        #endregion

        #region Constructor
        
        /// <summary>
        /// Fills the About fields from the running assembly's metadata. In design mode every field
        /// stays null.
        /// </summary>
        public AboutViewModel()
        {
            if (IsInDesignMode == false)
            {
                Assembly asm = Assembly.GetExecutingAssembly();

                // Version and build
                Version asmVer = asm.GetName().Version;

                try
                {
                    Version = asmVer.ToString();
                    FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(asm.Location);
                    Version = String.Format("{0} ({1})", fileVersionInfo.FileVersion.ToString(), asmVer.ToString());
                }
                catch
                {
                }

                // Get custom attributes
                foreach (object attribute in asm.GetCustomAttributes(false))
                {
                    if (attribute is AssemblyTitleAttribute)
                    {
                        Title = (attribute as AssemblyTitleAttribute).Title;
                    }
                    else if (attribute is AssemblyCompanyAttribute)
                    {
                        Company = (attribute as AssemblyCompanyAttribute).Company;
                    }
                    else if (attribute is AssemblyCopyrightAttribute)
                    {
                        Copyright = (attribute as AssemblyCopyrightAttribute).Copyright;
                    }
                    else if (attribute is AssemblyDescriptionAttribute)
                    {
                        Description = (attribute as AssemblyDescriptionAttribute).Description;
                    }
                    else if (attribute is AssemblyTrademarkAttribute)
                    {
                        Trademark = (attribute as AssemblyTrademarkAttribute).Trademark;
                    }
                }

                asmVer = null;
                asm = null;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Cleans up variables and command properties.
        /// 
        /// The ViewModelBase subclass requesting to be cleaned up will automatically be
        /// removed from the Messenger's list of subscribers.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion

        #region Interface properties

        /// <summary>
        /// Each of these setters only raises a change when the value really differs, so setting the
        /// same value again does not update the bindings.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (_title == value)
                    return;

                string oldValue = _title;
                _title = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(TitlePropertyName);
            }
        }

        public string Description
        {
            get { return _desc; }
            set
            {
                if (_desc == value)
                    return;

                string oldValue = _desc;
                _desc = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(DescriptionPropertyName);
            }
        }

        public string Company
        {
            get { return _company; }
            set
            {
                if (_company == value)
                    return;

                string oldValue = _company;
                _company = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(CompanyPropertyName);
            }
        }

        public string Copyright
        {
            get { return _copyright; }
            set
            {
                if (_copyright == value)
                    return;

                string oldValue = _copyright;
                _copyright = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(CopyrightPropertyName);
            }
        }

        public string Trademark
        {
            get { return _trademark; }
            set
            {
                if (_trademark == value)
                    return;

                string oldValue = _trademark;
                _trademark = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(TrademarkPropertyName);
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                if (_version == value)
                    return;

                string oldValue = _version;
                _version = value;

                // Update bindings and broadcast change using INotifyPropertyChanged
                RaisePropertyChanged(VersionPropertyName);
            }
        }
        #endregion
    }
}
