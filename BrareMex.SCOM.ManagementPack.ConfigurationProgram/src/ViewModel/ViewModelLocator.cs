using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    /// <summary>
    /// This class contains static references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Sets the locator provider before registering, so the properties below can resolve
        /// through ServiceLocator.Current. Each type is registered without a key, so SimpleIoc
        /// hands out one shared instance per type.
        /// </summary>
        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<LogsViewModel>();
            SimpleIoc.Default.Register<GatewaysViewModel>();
            SimpleIoc.Default.Register<ServiceViewModel>();
            SimpleIoc.Default.Register<ServiceSettingsViewModel>();
            SimpleIoc.Default.Register<AddEditGatewayViewModel>();
            SimpleIoc.Default.Register<FindGatewaysViewModel>();
            SimpleIoc.Default.Register<AboutViewModel>();
        }

        #region ViewModels
        /// <summary>
        /// Gets the Main property.
        /// </summary>
        public MainViewModel Main
        {
            // Resolved on every get, but SimpleIoc returns the same cached instance each time.
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        /// <summary>
        /// Gets the Logs property.
        /// </summary>
        public LogsViewModel Logs
        {
            get
            {
                return ServiceLocator.Current.GetInstance<LogsViewModel>();
            }
        }

        /// <summary>
        /// Gets the Gateways property.
        /// </summary>
        public GatewaysViewModel Gateways
        {
            get
            {
                return ServiceLocator.Current.GetInstance<GatewaysViewModel>();
            }
        }

        /// <summary>
        /// Gets the AddEditGatewayDialog property.
        /// </summary>
        public AddEditGatewayViewModel AddEditGateway
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AddEditGatewayViewModel>();
            }
        }

        /// <summary>
        /// Gets the FindGatewaysDialog property.
        /// </summary>
        public FindGatewaysViewModel FindGateways
        {
            get
            {
                return ServiceLocator.Current.GetInstance<FindGatewaysViewModel>();
            }
        }

        /// <summary>
        /// Gets the ServiceSettings property.
        /// </summary>
        public ServiceSettingsViewModel ServiceSettings
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ServiceSettingsViewModel>();
            }
        }

        /// <summary>
        /// Gets the Service property.
        /// </summary>
        public ServiceViewModel Service
        {
            get
            {
                return ServiceLocator.Current.GetInstance<ServiceViewModel>();
            }
        }

        /// <summary>
        /// Gets the About property.
        /// </summary>
        public AboutViewModel About
        {
            get
            {
                return ServiceLocator.Current.GetInstance<AboutViewModel>();
            }
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// GetInstance creates any view model not yet created, so each one is cleaned even if never
        /// shown. Main goes last because its Cleanup frees cmdlet resources and disposes the shared
        /// log. Keep it after any cleanup that could still use them.
        /// </summary>
        public static void Cleanup()
        {
            ServiceLocator.Current.GetInstance<AddEditGatewayViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<FindGatewaysViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<ServiceSettingsViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<ServiceViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<GatewaysViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<LogsViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<AboutViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<MainViewModel>().Cleanup();
        }
        #endregion
    }
}
