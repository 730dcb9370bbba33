/*
 * Code-behind of the Logs screen. On load and on Refresh, FillList asks the LogsViewModel to
 * rebuild its list, then groups that list's default collection view by LogType. A double click or
 * the Show button asks the view model to show the chosen log. Every handler casts DataContext to
 * LogsViewModel, so any other DataContext makes them throw.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for UCLogs.xaml: the log files grouped by type; a double click shows one.
    /// </summary>
    public partial class Logs : UserControl
    {
        public Logs()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            FillList();
        }

        private void FillList()
        {
            LogsViewModel vm = (LogsViewModel)this.DataContext;
            vm.FillList();
            // The view model may leave the list null, and then there is nothing to group.
            if (vm.LogListDisplay != null)
            {
                ICollectionView view = CollectionViewSource.GetDefaultView(vm.LogListDisplay);
                // WPF hands back the same default view for the same collection, so a refresh that
                // keeps the collection would otherwise add the LogType grouping a second time.
                if (view.GroupDescriptions.Count == 0)
                {
                    view.GroupDescriptions.Add(new PropertyGroupDescription("LogType"));
                }
            }
        }

        private void lvwLogs_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ((LogsViewModel)this.DataContext).ShowLog();
        }

        private void btnShow_Click(object sender, RoutedEventArgs e)
        {
            ((LogsViewModel)this.DataContext).ShowLog();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            FillList();
        }
    }
}
