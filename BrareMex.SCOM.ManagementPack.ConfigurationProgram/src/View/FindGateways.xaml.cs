using System.Windows;
using System.Windows.Input;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for FindGateways.xaml: lists the gateways that answer the search; OK
    /// leaves the chosen one in the view model's SelectedGateway.
    /// </summary>
    public partial class FindGateways : Window
    {
        public FindGateways()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((FindGatewaysViewModel)this.DataContext).FindGateways();
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((FindGatewaysViewModel)this.DataContext).OKCommand.Execute(this);
        }
    }
}
