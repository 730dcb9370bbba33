/*
 * Code-behind for a service panel whose Start, Stop and Restart buttons do not call the view model
 * directly. Each button sends a message instead. While the control is loaded it is registered for
 * those messages, and it routes each one to the matching ServiceViewModel method. Loading also
 * starts the view model's service query thread, and unloading stops that thread before
 * unsubscribing, so both the polling and the subscriptions last only as long as the control is
 * loaded.
 */
using System.Windows;
using System.Windows.Controls;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for UCService.xaml
    /// </summary>
    public partial class Service : UserControl
    {
        public Service()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are registered here and removed in UserControl_Unloaded, so a click
            // message reaches this control only while it is loaded.
            GenericAppMessage.Register(this, MessageType.ServiceRestartClicked, RestartService);
            GenericAppMessage.Register(this, MessageType.ServiceStartClicked, StartService);
            GenericAppMessage.Register(this, MessageType.ServiceStopClicked, StopService);
            ((ServiceViewModel)this.DataContext).StartServiceQueryThread();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ServiceViewModel)this.DataContext).StopServiceQueryThread();
            GenericAppMessage.Unregister(this, RestartService);
            GenericAppMessage.Unregister(this, StartService);
            GenericAppMessage.Unregister(this, StopService);
        }

        /// <summary>
        /// The message argument is not used; the action always goes to the current DataContext.
        /// </summary>
        private void StartService(object sService)
        {
            ((ServiceViewModel)this.DataContext).StartService();
        }

        private void StopService(object sService)
        {
            ((ServiceViewModel)this.DataContext).StopService();
        }

        private void RestartService(object sService)
        {
            ((ServiceViewModel)this.DataContext).RestartService();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // This control receives its own message through the StartService registration made on
            // load; the Stop and Restart buttons follow the same path.
            GenericAppMessage.Send(null, MessageType.ServiceStartClicked);
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            GenericAppMessage.Send(null, MessageType.ServiceStopClicked);
        }

        private void btnRestart_Click(object sender, RoutedEventArgs e)
        {
            GenericAppMessage.Send(null, MessageType.ServiceRestartClicked);
        }
    }
}
