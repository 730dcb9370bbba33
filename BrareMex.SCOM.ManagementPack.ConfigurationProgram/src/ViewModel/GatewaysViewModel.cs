/*
 * Backs the gateways view. It loads the gateway list from file on demand and builds the displayed,
 * optionally filtered collection, marking enabled gateways that go beyond the license terms. It
 * also runs the add, edit, delete, enable and disable actions. GetFilteredDisplayList is the entry
 * point: it loads the list through FillList when the list is null or empty, and it ends with
 * CheckPowerShell. Both the license checks and CheckPowerShell raise the delayed popup through
 * PopupWindowOpen. Every change to the stored list goes through SaveGateways, which takes a
 * backup, writes the file and broadcasts GatewaysRefresh.
 */
namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Management.Automation;
    using System.Windows;
    using System.Windows.Threading;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.View;
    using Microsoft.Win32;
    using Xceed.Wpf.Toolkit;
    using GalaSoft.MvvmLight.Messaging;
    using System.Text.RegularExpressions;

    /// <summary>
    /// This class contains properties that a View can data bind to.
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
    public class GatewaysViewModel : ViewModelBase
    {
        #region Constants

        #region Property bools

        /// <summary>
        /// Assigning true doesn't show the popup at once. Outside design mode it starts two
        /// dispatcher timers: one opens the popup after 500 ms, the other closes it 5 s after the
        /// assignment, so it stays visible for about 4.5 s. Assigning false closes it at once.
        /// While the field is still false, every true assignment starts another pair of timers.
        /// </summary>
        public bool PopupWindowOpen
        {
            get
            {
                return m_bPopupWindowOpen;
            }
            set
            {
                // Every assignment is traced with a millisecond timestamp before the equality
                // check, so repeated assignments show up in the trace as well.
                System.Diagnostics.Trace.WriteLine(String.Format("{0} PopupWindowOpen={1}", DateTime.Now.ToString("HH:mm:ss.ffff"), value));
                if (m_bPopupWindowOpen == value)
                    return;

                if (IsInDesignMode == false)
                {
                    if (value == true)
                    {
                        //start the timer for showing the popup
                        DispatcherTimer showpopupdelaytimer = new DispatcherTimer
                        {
                            Interval = new TimeSpan(0, 0, 0, 0, 500)
                        };

                        showpopupdelaytimer.Tick += (new EventHandler(tickstart));
                        showpopupdelaytimer.Start();

                        DispatcherTimer hidepopuptimer = new DispatcherTimer
                        {
                            Interval = new TimeSpan(0, 0, 0, 5, 0)
                        };
                        hidepopuptimer.Tick += (new EventHandler(tickstop));
                        hidepopuptimer.Start();
                    }
                    else
                    {
                        // Closing is applied directly and notified. Timers that are already
                        // running are not stopped, so a pending open timer can still reopen the
                        // popup later.
                        m_bPopupWindowOpen = value;
                        this.RaisePropertyChanged(() => PopupWindowOpen);
                    }

                }
            }
        }

        /// <summary>
        /// Text shown in the popup. It starts as the license notice, and CheckPowerShell replaces
        /// it when its check fails. Nothing resets it, so later license popups show whichever
        /// message was set last.
        /// </summary>
        public string PopupMessage
        {
            get { return m_sPopupMessage; }
            set
            {
                if (m_sPopupMessage == value)
                    return;

                string sOldPopupMessage = m_sPopupMessage;
                m_sPopupMessage = value;

                this.RaisePropertyChanged(() => PopupMessage);
            }
        }

        /// <summary>
        /// Fires once, 500 ms after a true assignment. It stops its own timer, sets the field and
        /// notifies. The PopupWindowOpen = true that follows finds the field already true and
        /// returns after tracing, so it starts no new timers.
        /// </summary>
        private void tickstart(object sender, EventArgs e)
        {
            DispatcherTimer timer = (sender as DispatcherTimer);
            timer.Stop();
            m_bPopupWindowOpen = true;
            this.RaisePropertyChanged(() => PopupWindowOpen);
            PopupWindowOpen = true;

        }
        /// <summary>
        /// Fires 5 s after the true assignment and closes the popup by writing the field directly,
        /// bypassing the setter.
        /// </summary>
        private void tickstop(object sender, EventArgs e)
        {
            DispatcherTimer timer = (sender as DispatcherTimer);
            timer.Stop();
            m_bPopupWindowOpen = false;
            this.RaisePropertyChanged(() => PopupWindowOpen);
        }

        #endregion

        #endregion

        #region Local Variables

        /// <summary>
        /// Backing field for the popup state. Only the setter's false branch and the two tick
        /// handlers write it.
        /// </summary>
        private bool m_bPopupWindowOpen;

        // The current gateways list
        private GatewayList m_lstGateways;
        /// <summary>
        /// The collection the view binds to. GetFilteredDisplayList replaces it with a new instance
        /// on each call instead of clearing it, which raises a single property change.
        /// </summary>
        private ObservableCollection<Gateway> m_lstGatewayDisplay;
        private Gateway m_selectedGateway;
        private string m_sPopupMessage = "Please check your license";
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GatewaysViewModel class.
        /// </summary>
        public GatewaysViewModel()
        {
            // Outside design mode nothing is loaded here; the gateway list is first read by
            // GetFilteredDisplayList.
            if (IsInDesignMode == true)
                PopupWindowOpen = true;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Only FillList replaces the loaded list, and it does so without change notification; the
        /// view binds to GatewayListDisplay instead.
        /// </summary>
        public GatewayList GatewayList
        {
            get
            {
                return m_lstGateways;
            }
            private set
            {
                m_lstGateways = value;
            }
        }

        public ObservableCollection<Gateway> GatewayListDisplay
        {
            get { return m_lstGatewayDisplay; }
            set
            {
                if (m_lstGatewayDisplay == value)
                    return;

                ObservableCollection<Gateway> oldValue = m_lstGatewayDisplay;
                m_lstGatewayDisplay = value;
                // Trigger event to update observers
                this.RaisePropertyChanged(() => GatewayListDisplay);
            }
        }

        public Gateway SelectedGateway
        {
            get { return m_selectedGateway; }
            set
            {
                if (m_selectedGateway == value)
                    return;

                Gateway oldValue = m_selectedGateway;
                m_selectedGateway = value;
                // Trigger event to update observers
                this.RaisePropertyChanged(() => SelectedGateway);
            }
        }

        #endregion

        #region Commands

        #region NewGatewayCommands

        private RelayCommand m_cmdNewGateway;
        /// <summary>
        /// Gets the NewGatewayCommand.
        /// </summary>
        public RelayCommand NewGatewayCommand
        {
            // Each command is created on first access and cached in its field, so bindings always
            // get the same instance.
            get
            {
                return m_cmdNewGateway
                    ?? (m_cmdNewGateway = new RelayCommand(
                    () =>
                    {
                        NewGateway(true);
                    }));
            }
        }

        #endregion
        #region EditGatewayCommands

        private RelayCommand m_cmdEditGateway;
        /// <summary>
        /// Gets the EditGatewayCommand.
        /// </summary>
        public RelayCommand EditGatewayCommand
        {
            get
            {
                return m_cmdEditGateway ?? (m_cmdEditGateway = new RelayCommand(() =>
                    {
                        EditGateway(true);
                    }));
            }
        }

        #endregion

        #region DeleteGatewayCommands

        private RelayCommand m_cmdDeleteGateway;
        /// <summary>
        /// Gets the DeleteGatewayCommand.
        /// </summary>
        public RelayCommand DeleteGatewayCommand
        {
            get
            {
                return m_cmdDeleteGateway
                    ?? (m_cmdDeleteGateway = new RelayCommand(
                    () =>
                    {
                        DeleteGateway();
                    }));
            }
        }

        #endregion
        #endregion
        #region Methods
        public override void Cleanup()
        {
            // Clean up if needed

            base.Cleanup();
        }

        /// <summary>
        /// Replaces GatewayList with the contents read from file. If reading throws, the exception
        /// is logged and the previous list, which may be null, stays in place.
        /// </summary>
        public void FillList()
        {
            try
            {
                if (Helper.LicenseDateLimit != null && Helper.LicenseEnabled != null && Helper.LicenseFree != null)
                {
                }
                GatewayList = Model.GatewayList.ReadFromFile();
            }
            catch (Exception e)
            {
                BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);
            }


        }

        /// <summary>
        /// fill and filter the GatewayListDisplay 
        /// </summary>
        /// <param name="sIdentityFilter"></param>
        public void GetFilteredDisplayList(string sIdentityFilter)
        {

            // No list --> read the Gateways
            if (GatewayList == null)
            {
                // A null or empty list triggers a reload, so an empty file is read again on every
                // call.
                FillList();
            }

            else if (GatewayList.Count == 0)
            {
                FillList();
            }

            // If loading failed, the display collection is left as it was, but the PowerShell
            // check at the end still runs.
            if (GatewayList != null)
            {
                // iLimit counts only enabled gateways, in list order, so the user limit applies to
                // the first enabled ones. Disabled gateways are shown but not counted.
                int iLimit = 0;
                // Select filtered list
                if (String.IsNullOrWhiteSpace(sIdentityFilter) == true)
                {
                    GatewayListDisplay = new ObservableCollection<Gateway>();
                    foreach (Gateway gat in GatewayList)
                    {
                        if (gat.Enabled == true)
                        {
                            iLimit = iLimit + 1;
                            // License rules apply only to enabled gateways and are skipped when
                            // the license is free. The gateway is marked if no license is enabled,
                            // if the user limit is null, or if a positive limit is below the
                            // running count. Example: with LicenseMaxUsers = 3 the first three
                            // enabled gateways pass, and the fourth is marked when iLimit becomes
                            // 4. A limit of 0 or less sets no count limit; in that case an expiry
                            // date before today marks the gateway.
                            if (Helper.LicenseFree != true)
                            {
                                if (Helper.LicenseEnabled != true)
                                {
                                    // This method only ever sets the flag and never clears it.
                                    gat.DeactivatedByLicense = true;
                                    PopupWindowOpen = true;
                                }

                                else if (Helper.LicenseMaxUsers == null || (Helper.LicenseMaxUsers > 0 && Helper.LicenseMaxUsers < iLimit))
                                {
                                    gat.DeactivatedByLicense = true;
                                    PopupWindowOpen = true;
                                }
                                else if (Helper.LicenseDateLimit != null)
                                {
                                    // today date
                                    if (Helper.LicenseDateLimit < DateTime.Today)
                                    {
                                        gat.DeactivatedByLicense = true;
                                        PopupWindowOpen = true;
                                    }
                                }
                            }
                        }
                        // Every gateway is added whether it is marked or not; the flag only
                        // informs the view.
                        GatewayListDisplay.Add(gat);
                    }
                }
                // Return a selected subset
                else
                {
                    if (String.IsNullOrWhiteSpace(sIdentityFilter) == false)
                    {
                        // Construct the regex for matching the identity
                        Regex likeRegexObj = new Regex(String.Format(@"{0}", Regex.Escape(sIdentityFilter)));

                        GatewayListDisplay = new ObservableCollection<Gateway>();
                        foreach (Gateway gat in GatewayList)
                        {
                            // Select the sublist selected for
                            if (likeRegexObj.IsMatch(gat.Identity) == true)
                            {
                                if (gat.Enabled == true)
                                {
                                    // Here iLimit counts only enabled gateways that pass the
                                    // filter, so the gateways that hit the user limit can differ
                                    // from those in the unfiltered view.
                                    iLimit = iLimit + 1;
                                    if (Helper.LicenseFree != true)
                                    {
                                        if (Helper.LicenseEnabled != true)
                                        {
                                            gat.DeactivatedByLicense = true;
                                            PopupWindowOpen = true;
                                        }

                                        else if (Helper.LicenseMaxUsers == null || (Helper.LicenseMaxUsers > 0 && Helper.LicenseMaxUsers < iLimit))
                                        {
                                            gat.DeactivatedByLicense = true;
                                            PopupWindowOpen = true;
                                        }
                                        else if (Helper.LicenseDateLimit != null)
                                        {
                                            // today date
                                            if (Helper.LicenseDateLimit < DateTime.Today)
                                            {
                                                gat.DeactivatedByLicense = true;
                                                PopupWindowOpen = true;
                                            }
                                        }
                                    }
                                }
                                GatewayListDisplay.Add(gat);
                            }
                        }
                    }
                }
            }
            // Runs after every display refresh, whether or not the list loaded.
            CheckPowerShell();
        }

        public void CheckPowerShell()
        {
            try
            {
                // Looks under the PowerShell 3 engine key. A missing key, or a missing
                // PowerShellVersion value, counts as a failed check and opens the popup with the
                // PowerShell message.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\PowerShell\\3\\PowerShellEngine"))
                {
                    Boolean bCheckOK = false;

                    if (registryKey != null)
                    {
                        // Get the package version
                        string sPSVersion = (string)registryKey.GetValue("PowerShellVersion");
                        // Check the version is 3.0
                        if (sPSVersion == null)
                            bCheckOK = false;
                        else
                        {
                            // Version compares its parts one by one, so "5.1.17763.1" passes
                            // against 3.0. A string Version cannot parse throws, and the catch
                            // only logs it, without showing the popup.
                            Version vNewVersion = new Version(sPSVersion);
                            Version vMinVersion = new Version("3.0");
                            if (vNewVersion >= vMinVersion)
                                bCheckOK = true;
                        }
                    }
                    if (bCheckOK == false)
                    {
                        PopupMessage = "You need to have PowerShell (at least) version 3 installed, to run monitoring against BrareMex Gateways successfully.";
                        PopupWindowOpen = true;
                    }
                }
            }
            catch (Exception e)
            {
                BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);

            }
        }

        /// <summary>
        /// Gets the identity of the selected Gateway
        /// </summary>
        public string GetSelectedGatewayId()
        {
            // Returns null when nothing is selected, so callers must handle the no-selection case.
            if (SelectedGateway == null)
                return null;

            return SelectedGateway.Identity;
        }

        /// <summary>
        /// Displays the AddEditGateway dialog with a new Gateway object
        /// </summary>
        /// <param name="bSimple"></param>
        public void NewGateway(bool bSimple)
        {
                AddEditGateway dialog = new AddEditGateway();
                bool? result = dialog.ShowDialog();

                if (result == true)
                    return;
        }

        /// <summary>
        /// Sends GatewaysRefresh with a null sender so subscribers can reload. The Gateway created
        /// around the send is disposed when the block ends.
        /// </summary>
        public void ImportGateway()
        {
            using (Gateway gateway = new Gateway())
            {
                // refresh Gateway list
                GenericAppMessage.Send(null, MessageType.GatewaysRefresh);
            }
        }

        /// <summary>
        /// Displays the AddEditGateway dialog with the selected Gateway object or
        /// sets it up for a new object
        /// </summary>
        /// <param name="bSimple"></param>
        public void EditGateway(bool bSimple)
        {
            try
            {
                    // With a selection, the dialog gets the result of SelectedGateway.Clone()
                    // instead of the selected instance. Without one, it falls back to the
                    // new-gateway dialog.
                    if (SelectedGateway != null)
                    {
                        AddEditGateway dialog = new AddEditGateway(SelectedGateway.Clone() as Model.Gateway);
                        dialog.ShowDialog();
                    }
                    else
                    {
                    NewGateway(bSimple);
                    }
                }
            catch (Exception e)
            {
                BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);
            }
        }

        public void DeleteGateway()
        {
            try
            {
                // The selection is read once, and that same reference is removed after
                // confirmation.
                Gateway gateway = SelectedGateway;
                if (gateway != null)
                {
                    // Asks through the Xceed message box with Yes as the default button, styled by
                    // the App's MessageBoxQuestionStyle. Any other answer leaves the list
                    // unchanged. GatewayListDisplay is not touched here; SaveGateways broadcasts
                    // GatewaysRefresh afterwards.
                    if (Xceed.Wpf.Toolkit.MessageBox.Show("Do you really want to delete the selected Gateway?", "Delete Gateways", MessageBoxButton.YesNo, MessageBoxImage.None, MessageBoxResult.Yes, (Application.Current as App).MessageBoxQuestionStyle) == MessageBoxResult.Yes)
                    {
                        GatewayList.Remove(gateway);
                        SaveGateways();
                    }

                }
            }
            catch (Exception e)
            {
                BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);
            }
        }

        /// <summary>
        /// Saves Gateways to disk
        /// </summary>
        public void SaveGateways()
        {
            // The backup is taken before the file is overwritten. Exceptions are not caught here
            // and reach the caller: DeleteGateway logs them, while EnableGateway and
            // DisableGateway pass them on.
            GatewayList.BackupSettingsFiles();
            GatewayList.SaveAsFile();
            // Inform everybody
            GenericAppMessage.Send(null, MessageType.GatewaysRefresh);

        }

        public void EnableGateway(string sId)
        {
            // Needs GatewayList to be loaded. An identity that isn't found leaves everything
            // unchanged and saves nothing.
            Gateway gat = GatewayList.FindGatewayByIdentity(sId);
            if (gat != null)
            {
                gat.Enabled = true;
                SaveGateways();
            }
        }

        public void DisableGateway(string sId)
        {
            // Mirrors EnableGateway but clears Enabled. A disabled gateway is no longer counted
            // against the user limit on the next display refresh.
            Gateway gat = GatewayList.FindGatewayByIdentity(sId);
            if (gat != null)
            {
                gat.Enabled = false;
                SaveGateways();
            }
        }

        #endregion
    }
}
