using System.Windows;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for AddEditGateway.xaml: the dialog edits the view model's
    /// SelectedGateway, a new gateway or the one given.
    /// </summary>
    public partial class AddEditGateway : Window
    {
        public AddEditGateway() : this(null)
        {
        }

        public AddEditGateway(Gateway gateway)
        {
            InitializeComponent();
            AddEditGatewayViewModel vm = (AddEditGatewayViewModel)this.DataContext;
            vm.IsReadOnly = false;
            vm.PopupWindowOpen = false;
            vm.SelectedGateway = gateway ?? new Gateway();
            pwdPassword.Password = vm.SelectedGateway.Password ?? "";
        }

        /// <summary>
        /// A PasswordBox does not bind, so its text is handed to the gateway here.
        /// </summary>
        private void pwdPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            AddEditGatewayViewModel vm = (AddEditGatewayViewModel)this.DataContext;
            if (vm.SelectedGateway != null)
            {
                vm.SelectedGateway.Password = pwdPassword.Password;
            }
        }

        // Runs before OKCommand: Enter leaves the focus in a text box, whose text reaches the gateway when it loses it.
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            ((UIElement)sender).Focus();
        }

        private void btnPopup_Click(object sender, RoutedEventArgs e)
        {
            ((AddEditGatewayViewModel)this.DataContext).PopupWindowOpen = false;
        }
    }
}
