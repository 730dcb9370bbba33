using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;
using GalaSoft.MvvmLight;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    // Note that this is not the Singleton pattern, as there are public constructors for each of these classes.  But it is a pattern for
    // single instances, and can be thought of as a singleton pattern without the static constructor.
    public static class ViewHolder
    {
        /// <summary>
        /// Each field starts null and is filled by its property on first read, so a view is built
        /// only when first shown and the same instance is reused after that.
        /// </summary>
        private static MainWindow    mainView;
        private static Gateways      gatewaysView;
        private static Logs          logsView;
        private static Service       serviceView;
        private static About         aboutView;
        private static AddEditGateway addEditView;
        private static FindGateways  findView;
        private static ServiceSettings serviceSettingsView;
    
        // Note: for MVVM pattern we need to hold static strong references to the views

        public static MainWindow StaticMainView
        {
            // The ?? check is not locked, so these properties must only be read from the UI thread
            // that owns the views.
            get { return mainView ?? (mainView = new MainWindow()); }
        }

        /// <summary>
        /// Switching back to Service shows the same control, so whatever state it held when it was
        /// swapped out is still there.
        /// </summary>
        public static Service StaticServiceView
        {
            get { return serviceView ?? (serviceView = new Service()); }
        }

        public static Gateways StaticGatewaysView
        {
            get { return gatewaysView ?? (gatewaysView = new Gateways()); }
        }

        public static Logs StaticLogsView
        {
            get { return logsView ?? (logsView = new Logs()); }
        }

        public static About StaticAboutView
        {
            get { return aboutView ?? (aboutView = new About()); }
        }

        public static AddEditGateway StaticAddEditGatewayView
        {
            get { return addEditView ?? (addEditView = new AddEditGateway()); }
        }

        public static FindGateways StaticFindGatewaysView
        {
            get { return findView ?? (findView = new FindGateways()); }
        }

        public static ServiceSettings StaticServiceSettingsView
        {
            get { return serviceSettingsView ?? (serviceSettingsView = new ServiceSettings()); }
        }
    }
}
