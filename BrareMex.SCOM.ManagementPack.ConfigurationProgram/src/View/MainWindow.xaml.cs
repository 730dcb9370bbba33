/*
 * Hosts the application's main window, which swaps its content area between cached views from
 * ViewHolder with a flip-out and flip-in storyboard pair. A screen-change message records the
 * requested view as nextView on the MainViewModel and starts FlipOut. When FlipOut completes, the
 * content is replaced and FlipIn starts. When FlipIn completes, nextView becomes currentView and
 * is cleared. Wait-screen messages drive a shared counter so the progress indicator stays visible
 * until every started operation has closed, and the window placement is restored on startup and
 * saved on closing.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Properties;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Closing += (s, e) => ViewModelLocator.Cleanup();
        }

        private int asynchProcesses = 0;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ChangeMainScreenMessage.Register(this, OnChangeScreenMessage);
            ShowWaitScreen.Register(this, OnShowWaitScreen);
            CloseWaitScreen.Register(this, OnCloseWaitScreen);

            (Resources["FlipOut"] as Storyboard).Completed += FlipOutCompleted;
            (Resources["FlipIn"] as Storyboard).Completed += FlipInCompleted;
            // The handlers are registered first so that this initial request to show the gateways
            // view runs through the same flip sequence as any later switch.
            ChangeMainScreenMessage.Send(ViewTypes.GatewaysView);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ChangeMainScreenMessage.Unregister(this, OnChangeScreenMessage);
            ShowWaitScreen.Unregister(this, OnShowWaitScreen);
            CloseWaitScreen.Unregister(this, OnCloseWaitScreen);

            (Resources["FlipOut"] as Storyboard).Completed -= FlipOutCompleted;
            (Resources["FlipIn"] as Storyboard).Completed -= FlipInCompleted;

            // The views come from ViewHolder as static instances, so clearing the content detaches
            // the shared view from this window.
            content.Content = null;
        }

        private void FlipOutCompleted(object sender, EventArgs e)
        {
            // Change the content of the UserControl to the new selection 
            content.Content = ScreenNameToView((DataContext as MainViewModel).nextView);
            (Resources["FlipIn"] as Storyboard).Begin();
        }

        private void FlipInCompleted(object sender, EventArgs e)
        {
            (DataContext as MainViewModel).currentView = (DataContext as MainViewModel).nextView;
            (DataContext as MainViewModel).nextView = null;
        }

        /// <summary>
        /// FlipInCompleted resets nextView to null, so this check only ignores a request for a view
        /// that is still mid-transition.
        /// </summary>
        private void OnChangeScreenMessage(string viewName)
        {
            // Check for view already selected
            if ((DataContext as MainViewModel).nextView == viewName)
                return; // Already 

            (DataContext as MainViewModel).nextView = viewName;
            (Resources["FlipOut"] as Storyboard).Begin();
        }

        private void OnShowWaitScreen(string msg)
        {
            if (this.DataContext != null)
            {
                (DataContext as MainViewModel).ProgressVisible = true;
            }

            // Counts overlapping operations: two shows followed by one close leave the count at 1,
            // so the progress indicator stays visible.
            asynchProcesses++;
            Helper.WriteOutput("OnShowWaitScreen"); 
        }

        private void OnCloseWaitScreen(string msg)
        {
            asynchProcesses--;
            // Clamping to zero keeps an unmatched close from driving the count negative, which
            // would otherwise make the next show leave the indicator hidden.
            if (asynchProcesses <= 0)
            {
                asynchProcesses = 0;
                if (this.DataContext != null)
                {
                    (DataContext as MainViewModel).ProgressVisible = false; 
                }
            }
            Helper.WriteOutput("OnCloseWaitScreen");
        }

        /// <summary>
        /// Returns the cached instance for each name, so a view keeps its state across switches. An
        /// unknown name yields null, which leaves the content area empty.
        /// </summary>
        private static UserControl ScreenNameToView(string uri)
        {
            switch (uri)
            {
                case ViewTypes.ServiceView:
                    return ViewHolder.StaticServiceView;
                case ViewTypes.ServiceSettingsView:
                    return ViewHolder.StaticServiceSettingsView;
                case ViewTypes.LogsView:
                    return ViewHolder.StaticLogsView;
                case ViewTypes.GatewaysView:
                    return ViewHolder.StaticGatewaysView;
                case ViewTypes.AboutView:
                    return ViewHolder.StaticAboutView;
                default:
                    return null;
            }
        }

        private void trvSettings_Selected(object sender, RoutedEventArgs e)
        {

        }
        private void trvGateways_Selected(object sender, RoutedEventArgs e)
        {

        }
        private void trvLogs_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void trvService_Selected(object sender, RoutedEventArgs e)
        {

        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            string selectedPath = string.Empty;
            TreeViewItem currentNode = e.NewValue as TreeViewItem;

            // Walks up from the selected node, prepending each header with " - ". For example, a
            // child "Settings" under "Service" produces "Service - Settings". The walk ends when
            // the parent container is no longer a TreeViewItem, which is the case at the tree
            // root.
            while (currentNode != null)
            {
                if (string.IsNullOrWhiteSpace(selectedPath) == false)
                {
                    selectedPath = " - " + selectedPath;
                }
                selectedPath = currentNode.Header.ToString() + selectedPath;

                var itemsControl = ItemsControl.ItemsControlFromItemContainer(currentNode);

                if (itemsControl != null)
                {
                    currentNode = itemsControl as TreeViewItem;
                }
            }

            (this.DataContext as MainViewModel).SelectedTreePath = selectedPath;

            // Load the view
            if ((e.NewValue as TreeViewItem).Tag != null)
            {
                (this.DataContext as MainViewModel).
                    SwitchViewCommand.Execute((e.NewValue as TreeViewItem).Tag.ToString());
            }
        }


        /// <summary>
        /// The placement is applied here because a window handle exists by this point. MoveIntoView
        /// runs after it to adjust a saved position for the current screens.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            this.SetPlacement(Settings.Default.MainWindowPlacement);
            this.MoveIntoView();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saving here, while the window still exists, lets OnSourceInitialized restore the
            // same size and position on the next start.
            Settings.Default.MainWindowPlacement = this.GetPlacement();
            Settings.Default.Save();
        }
    }

}
