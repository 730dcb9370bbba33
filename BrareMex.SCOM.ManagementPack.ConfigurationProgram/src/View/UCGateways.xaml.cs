/*
 * Code-behind for a list of gateways that passes user actions to the GatewaysViewModel held in
 * DataContext. On load it asks that model for the display list with an empty filter, then
 * subscribes to gateway-refresh and licence-refresh messages, and it unsubscribes on unload. List
 * keys and double-clicks become toggle, save, edit or delete calls on the model. Checkbox clicks
 * enable or disable a gateway by the checkbox's Tag. The refresh button sends licence and gateway
 * refresh messages, which this control handles only while it is subscribed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for UCGateways.xaml
    /// </summary>
    public partial class Gateways : UserControl
    {
        public Gateways()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded is raised on the UI thread, so Invoke runs this block at once, before the
            // subscriptions below are made.
            this.Dispatcher.Invoke(new Action(() =>
               {
                   if (this.DataContext != null)
                   {
                       ((GatewaysViewModel)this.DataContext).GetFilteredDisplayList("");
                   }
               }));
            // Each subscription here is matched by an Unregister in UserControl_Unloaded, so an
            // unloaded control stops reacting to refresh messages.
            GenericAppMessage.Register(this, MessageType.GatewaysRefresh, RefreshGateways);
            GenericAppMessage.Register(this, MessageType.LicenseRefresh, LicenseRefresh);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            GenericAppMessage.Unregister(this, RefreshGateways);
            GenericAppMessage.Unregister(this, LicenseRefresh);
        }

        private void lvwGateways_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.DataContext != null)
            {
                // Only Space, F2, Return and Delete are handled; every other key is ignored.
                switch (e.Key)
                {
                    case Key.Space:
                        if (lvwGateways.SelectedItems.Count > 0)
                        {
                            // Each item is looked up by Identity in GatewayList, so the flag is
                            // changed on the object that list returns; a selected item with no
                            // match is skipped.
                            foreach (object item in lvwGateways.SelectedItems)
                            {
                                var oGateway = ((GatewaysViewModel)this.DataContext).GatewayList.FindGatewayByIdentity(((ConfigurationProgram.Model.Gateway)item).Identity);
                                if (oGateway != null)
                                {
                                    // Each gateway flips on its own, so a mixed selection stays
                                    // mixed: two enabled gateways and one disabled gateway become
                                    // two disabled and one enabled.
                                    if (oGateway.Enabled == true)
                                    {
                                        oGateway.Enabled = false;
                                    }
                                    else
                                    {
                                        oGateway.Enabled = true;
                                    }
                                }
                            }
                            ((GatewaysViewModel)this.DataContext).SaveGateways();
                        }
                        break;
                    // F2 and Return share the edit call used by a double-click.
                    case Key.F2:
                    case Key.Return:
                        ((GatewaysViewModel)this.DataContext).EditGateway(true);
                        break;
                    case Key.Delete:
                        ((GatewaysViewModel)this.DataContext).DeleteGateway();
                        break;
                }
            }
        }

        private void lvwGateways_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.DataContext != null)
            {
                ((GatewaysViewModel)this.DataContext).EditGateway(true);
            }
        }

        private void ImportGateway(object sPar)
        {
            ((GatewaysViewModel)this.DataContext).ImportGateway();
        }

        private void SaveGateways(object sPar)
        {
            ((GatewaysViewModel)this.DataContext).SaveGateways();
        }

        private void RefreshGateways(object o)
        {
            // Invoke runs the reload on the control's dispatcher thread and blocks the sender
            // until it finishes. FillList comes first so that the filtered display list is built
            // from the new data.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (this.DataContext != null)
                {
                    ((GatewaysViewModel)this.DataContext).FillList();
                    ((GatewaysViewModel)this.DataContext).GetFilteredDisplayList(null);
                }
            }));
        }

        private void LicenseRefresh(object o)
        {
            Settings oSettings = new Settings();
            oSettings.Load();
        }

        /// <summary>
        /// Reloads the licence, then the gateways, so the list shows the licence now in force.
        /// </summary>
        private void btnLicenseRefresh_Click(object sender, RoutedEventArgs e)
        {
            GenericAppMessage.Send(null, MessageType.LicenseRefresh);
            GenericAppMessage.Send(null, MessageType.GatewaysRefresh);
        }

        private void chkEnabled_Clicked(object sender, RoutedEventArgs e)
        {
            // The Tag carries the gateway's identifier and is passed on through ToString; a click
            // on a checkbox with no Tag does nothing.
            var igwUri = (sender as CheckBox).Tag;

            if (igwUri != null)
            {
                // IsChecked is a nullable bool, so an indeterminate (null) state takes the disable
                // branch.
                if ((sender as CheckBox).IsChecked == true)
                {
                    ((GatewaysViewModel)this.DataContext).EnableGateway(igwUri.ToString());
                }
                else
                {
                    ((GatewaysViewModel)this.DataContext).DisableGateway(igwUri.ToString());
                }
            }
        }

        private delegate void delFillList();

        private delegate void delFilterList(string sFilter, string sFilterUri);
    }
}
