/*
 * Backs the dialog that adds or edits one gateway and writes it back into the saved gateway list.
 * SelectedGateway is the shared record: the browse actions fill it, the key actions read its
 * credentials and store their results in it, and OK() merges it into the list on disk. Every
 * action reports through the same popup properties. Callers set PopupMessage, PopupSubMessage and
 * PopupButtonVisible first, then PopupWindowOpen, which starts a timer that closes the popup
 * again. The two cmdlet actions run on a BackgroundWorker and show ProgressVisible while they run.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Windows;
using System.Diagnostics;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.View;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Threading;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    public class AddEditGatewayViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Range and position for the progress bar. The maximum starts at 100 and the minimum and
        /// value at 0; nothing in this class changes them.
        /// </summary>
        private int m_iProgressMin;
        private int m_iProgressMax = 100;
        private int m_iProgressValue;

        private string m_sProgressMessage = "In Progress";
        private string m_sPopupMessage = "Success";
        private string m_sPopupSubMessage = "";
        private string m_sPopupButtonCaption = "OK";

        /// <summary>
        /// Master switch for the progress area. The message, bar and min/max getters each AND their
        /// own flag with this one.
        /// </summary>
        private bool m_bProgressVisible;
        private bool m_bProgressMinMaxVisible;
        /// <summary>
        /// These two default to true, so setting ProgressVisible alone shows both the message and
        /// the bar. The min/max labels stay hidden unless m_bProgressMinMaxVisible is also set.
        /// </summary>
        private bool m_bProgressMessageVisible = true;
        private bool m_bProgressBarVisible = true;
        private bool m_bPopupButtonVisible;
        /// <summary>
        /// Only stored and surfaced for binding. No code here switches it.
        /// </summary>
        private bool m_bProgressContinuous = true;
        private bool m_bPopupWindowOpen;
        private Gateway m_selectedGateway;
        private string m_sTitle;
        #endregion

        #region Constructor
        /// <summary>
        /// Nothing is initialised here. Commands are created on first access, and SelectedGateway
        /// must be assigned before OK or any gateway action runs, since those dereference it
        /// without a null check.
        /// </summary>
        public AddEditGatewayViewModel()
        {
        }
        #endregion Constructor

        #region Cleanup

        public override void Cleanup()
        {
            base.Cleanup();
        }

        #endregion Cleanup

        #region Public Properties

        public int ProgressMin
        {
            get
            {
                return m_iProgressMin;
            }

            set
            {

                m_iProgressMin = value;
                RaisePropertyChanged(() => ProgressMin);
            }
        }

        public int ProgressMax
        {
            get
            {
                return m_iProgressMax;
            }

            set
            {
                m_iProgressMax = value;
                RaisePropertyChanged(() => ProgressMax);
            }
        }

        public int ProgressValue
        {
            get
            {
                return m_iProgressValue;
            }

            set
            {
                m_iProgressValue = value;
                RaisePropertyChanged(() => ProgressValue);
            }
        }

        public string ProgressMessage
        {
            get
            {
                return m_sProgressMessage;
            }

            set
            {
                m_sProgressMessage = value;
                RaisePropertyChanged(() => ProgressMessage);
            }
        }

        /// <summary>
        /// Three other getters read this value, so the setter also raises their notifications.
        /// Without that, bound controls would keep their old visibility when only the master switch
        /// changes.
        /// </summary>
        public bool ProgressVisible
        {
            get
            {
                return m_bProgressVisible;
            }

            set
            {
                m_bProgressVisible = value;
                RaisePropertyChanged(() => ProgressVisible);
                RaisePropertyChanged(() => ProgressMessageVisible);
                RaisePropertyChanged(() => ProgressBarVisible);
                RaisePropertyChanged(() => ProgressMinMaxVisible);
            }
        }

        /// <summary>
        /// Visible only when both this flag and ProgressVisible are true. For example, flag true
        /// and ProgressVisible false gives false.
        /// </summary>
        public bool ProgressMessageVisible
        {
            get
            {
                return (m_bProgressMessageVisible && this.ProgressVisible);
            }

            set
            {
                m_bProgressMessageVisible = value;
                RaisePropertyChanged(() => ProgressMessageVisible);
                RaisePropertyChanged(() => ProgressVisible);
            }
        }

        public bool ProgressBarVisible
        {
            get
            {
                return (m_bProgressBarVisible && this.ProgressVisible);
            }

            set
            {
                m_bProgressBarVisible = value;
                RaisePropertyChanged(() => ProgressBarVisible);
                RaisePropertyChanged(() => ProgressVisible);
            }
        }

        public bool ProgressMinMaxVisible
        {
            get
            {
                return (m_bProgressMinMaxVisible && this.ProgressVisible);
            }

            set
            {
                m_bProgressMinMaxVisible = value;
                RaisePropertyChanged(() => ProgressMinMaxVisible);
                RaisePropertyChanged(() => ProgressVisible);
            }
        }

        public bool ProgressContinuous
        {
            get
            {
                return m_bProgressContinuous;
            }

            set
            {
                m_bProgressContinuous = value;
                RaisePropertyChanged(() => ProgressContinuous);
            }
        }

        public string PopupMessage
        {
            get
            {
                return m_sPopupMessage;
            }

            set
            {
                m_sPopupMessage = value;
                RaisePropertyChanged(() => PopupMessage);
            }
        }

        public string PopupSubMessage
        {
            get
            {
                return m_sPopupSubMessage;
            }

            set
            {
                m_sPopupSubMessage = value;
                RaisePropertyChanged(() => PopupSubMessage);
            }
        }

        public string PopupButtonCaption
        {
            get
            {
                return m_sPopupButtonCaption;
            }

            set
            {
                m_sPopupButtonCaption = value;
                RaisePropertyChanged(() => PopupButtonCaption);
            }
        }

        /// <summary>
        /// The getter ANDs the stored flag with PopupWindowOpen, so a closed popup always reports
        /// no button. The stored flag is still read by the PopupWindowOpen setter to choose the
        /// auto-close delay.
        /// </summary>
        public bool PopupButtonVisible
        {
            get
            {
                return (m_bPopupButtonVisible && this.PopupWindowOpen);
            }

            set
            {
                m_bPopupButtonVisible = value;
                RaisePropertyChanged(() => PopupButtonVisible);
                RaisePropertyChanged(() => PopupWindowOpen);
            }
        }

        public bool PopupWindowOpen
        {
            get
            {
                return m_bPopupWindowOpen;
            }

            set
            {
                // The trace is written before the equality check, so every assignment is logged
                // with its time stamp, including ones that change nothing.
                System.Diagnostics.Trace.WriteLine(string.Format("{0} PopupWindowOpen={1}", DateTime.Now.ToString("HH:mm:ss.ffff"), value));
                // Assigning the current value returns here, so no second timer is started for a
                // popup that is already open.
                if (m_bPopupWindowOpen == value) return;
                // At design time the value is never stored. The popup therefore stays closed in
                // the designer and no timer is created there.
                if (!this.IsInDesignMode)
                {
                    if (m_bPopupWindowOpen == false)
                    {
                        if (value == true)
                        {
                            // A timer is created only on the closed-to-open transition. It is
                            // bound explicitly to the application's dispatcher, so its Tick runs
                            // on the UI thread even when a BackgroundWorker opened the popup.
                            DispatcherTimer t = new DispatcherTimer(DispatcherPriority.Background, System.Windows.Application.Current.Dispatcher);
                            // The delay depends on the button flag as it stands now, so
                            // PopupButtonVisible must be set before PopupWindowOpen. With a button
                            // the popup closes after 10 seconds; without one (for example, after a
                            // successful import) it closes after 5 seconds.
                            t.Interval = new TimeSpan(0, 0, 0, (this.m_bPopupButtonVisible ? 10 : 5), 0);
                            t.Tick += tickstop;
                            t.Start();
                        }
                    }

                    m_bPopupWindowOpen = value;
                    RaisePropertyChanged(() => PopupWindowOpen);
                    RaisePropertyChanged(() => PopupButtonVisible);
                }
            }
        }

        /// <summary>
        /// Timer callback. It stops the timer so it fires only once, then closes the popup through
        /// the property, which also raises the PopupButtonVisible change.
        /// </summary>
        void tickstop(object sender, EventArgs e)
        {
            DispatcherTimer t = sender as DispatcherTimer;
            t.Stop();
            PopupWindowOpen = false;
        }

        /// <summary>
        /// Replacing the gateway also raises Title, because the title text is built from
        /// SelectedGateway.DisplayName. Assigning a value that compares equal with == returns
        /// without any notification.
        /// </summary>
        public Gateway SelectedGateway
        {
            get
            {
                return m_selectedGateway;
            }

            set
            {
                if (m_selectedGateway == value)
                {
                    return;
                }

                m_selectedGateway = value;
                RaisePropertyChanged(() => SelectedGateway);
                RaisePropertyChanged(() => Title);
            }
        }

        public string Title
        {
            get
            {
                // The getter builds the text from SelectedGateway. For example, a gateway with
                // DisplayName "gw01" gives "Add/Edit Gateway - gw01", and no gateway gives just
                // "Add/Edit Gateway".
                string title = "Add/Edit Gateway";
                if (this.SelectedGateway != null)
                    title += " - " + this.SelectedGateway.DisplayName;
                return title;
            }

            set
            {
                if (m_sTitle == value) return;
                m_sTitle = value;
                this.RaisePropertyChanged(() => this.Title);
            }
        }

        /// <summary>
        /// Public field behind IsReadOnly. Writing it directly skips the change notification;
        /// BrowseGateways goes through the property.
        /// </summary>
        public bool m_bIsReadOnly;
        public bool IsReadOnly
        {
            get
            {
                return this.m_bIsReadOnly;
            }

            set
            {
                if (m_bIsReadOnly == value) return;
                m_bIsReadOnly = value;
                this.RaisePropertyChanged(() => this.IsReadOnly);
            }
        }

        private RelayCommand<Window> m_cmdOK;

        /// <summary>
        /// Gets the OkCommand.
        /// </summary>
        public RelayCommand<Window> OKCommand
        {
            get
            {
                // Each command is built once on first access and then cached, so bindings get the
                // same instance on every read. With a null window the save still runs, but no
                // dialog result is set.
                return m_cmdOK
                    ?? (m_cmdOK = new RelayCommand<Window>(
                                          p =>
                                          {
                                              // OK handles its own exceptions; the dialog closes
                                              // with DialogResult true only when saving succeeded.
                                              if (OK() && p != null)
                                                  p.DialogResult = true;
                                          }));
            }
        }

        private RelayCommand<Window> m_cmdCancel;

        /// <summary>
        /// Gets the CancelCommand
        /// </summary>
        public RelayCommand<Window> CancelCommand
        {
            get
            {
                return m_cmdCancel
                    ?? (m_cmdCancel = new RelayCommand<Window>(
                                          p =>
                                          {
                                              // Setting DialogResult on a window shown with
                                              // ShowDialog closes it, and the caller sees false.
                                              // No data is saved or reverted here.
                                              if (p != null)
                                                  p.DialogResult = false;
                                          }));
            }
        }

        private RelayCommand m_cmdBrowseGate;

        /// <summary>
        /// Gets the BrowseGateCommand.
        /// </summary>
        public RelayCommand BrowseGateCommand
        {
            get
            {
                return m_cmdBrowseGate
                    ?? (m_cmdBrowseGate = new RelayCommand(
                                          () =>
                                          {
                                              BrowseGateways();
                                          }));
            }
        }

        private RelayCommand m_cmdBrowsePrivateKeyFile;

        /// <summary>
        /// Gets the BrowsePrivateKeyFileCommand.
        /// </summary>
        public RelayCommand BrowsePrivateKeyFileCommand
        {
            get
            {
                return m_cmdBrowsePrivateKeyFile
                    ?? (m_cmdBrowsePrivateKeyFile = new RelayCommand(
                                          () =>
                                          {
                                              BrowsePrivateKeyFile();
                                          }));
            }
        }

        private RelayCommand m_cmdInstallSSHKeyFile;

        /// <summary>
        /// Gets the InstallSSHKeysCommand.
        /// </summary>
        public RelayCommand InstallSSHKeyFileCommand
        {
            get
            {
                return m_cmdInstallSSHKeyFile
                    ?? (m_cmdInstallSSHKeyFile = new RelayCommand(
                                          () =>
                                          {
                                              InstallSSHKeys();
                                          }));
            }
        }

        private RelayCommand m_cmdGetZmqKeys;

        /// <summary>
        /// Gets the GetZmqKeysCommand.
        /// </summary>
        public RelayCommand GetZmqKeysCommand
        {
            get
            {
                return m_cmdGetZmqKeys
                    ?? (m_cmdGetZmqKeys = new RelayCommand(
                                          () =>
                                          {
                                              GetZmqKeys();
                                          }));
            }
        }

        private RelayCommand m_cmdWebInterface;

        /// <summary>
        /// Gets the WebInterfaceCommand.
        /// </summary>
        public RelayCommand WebInterfaceCommand
        {
            get
            {
                return m_cmdWebInterface
                    ?? (m_cmdWebInterface = new RelayCommand(
                                          () =>
                                          {
                                              try
                                              {
                                                  if (this.SelectedGateway != null)
                                                  {
                                                      using (Process webinterface = new Process())
                                                      {
                                                          ProcessStartInfo pi = new ProcessStartInfo(String.Format("http://{0}", this.SelectedGateway.IPAddress));
                                                          webinterface.StartInfo = pi;
                                                          webinterface.EnableRaisingEvents = true;
                                                          // UseShellExecute hands the URL to the shell, which
                                                          // opens it in the default browser. Disposing the
                                                          // Process object afterwards releases only its
                                                          // handle.
                                                          webinterface.StartInfo.UseShellExecute = true;
                                                          webinterface.Start();
                                                      }
                                                  }
                                              }
                                              catch (Exception oEx)
                                              {
                                                  // Failures here are only written to output; no popup
                                                  // is shown, unlike the other actions.
                                                  Helper.WriteOutput(oEx);
                                              }
                                          }));
            }
        }

        #endregion Public Properties

        #region Internal Methods

        internal bool OK()
        {
            try
            {
                // The whole list is reread from disk on every save, so edits made elsewhere since
                // the dialog opened are kept. A null result starts a new empty list only when there
                // is no file or it is blank: a file that could not be read is not overwritten.
                GatewayList OGatewayList = GatewayList.ReadFromFile();
                string sGatewaysFile = System.IO.Path.Combine(Settings.Default.AppDataPath, "Gateways.txt");
                if (OGatewayList == null && System.IO.File.Exists(sGatewaysFile) && !String.IsNullOrWhiteSpace(System.IO.File.ReadAllText(sGatewaysFile)))
                    throw new System.IO.IOException(sGatewaysFile + " could not be read.");
                if (OGatewayList == null) OGatewayList = new GatewayList();
                // Gateways are matched by Identity, not by reference. A match is replaced at the
                // same index so the list order is kept; a new identity is appended at the end.
                Gateway gateway = OGatewayList.FindGatewayByIdentity(this.SelectedGateway.Identity);
                if (gateway != null)
                {
                    int index = OGatewayList.IndexOf(gateway);
                    OGatewayList[index] = this.SelectedGateway;
                }
                else
                {
                    OGatewayList.Add(this.SelectedGateway);
                }
                // The backup is taken before the new list is written, so a failed SaveAsFile
                // leaves the previous files in the backup.
                OGatewayList.BackupSettingsFiles();
                OGatewayList.SaveAsFile();
                // The refresh message is sent only after a successful save. On any exception the
                // rest is skipped, the error goes to Helper.WriteOutput and is shown in the popup.
                GenericAppMessage.Send(null, MessageType.GatewaysRefresh);
                return true;
            }
            catch (Exception oEx)
            {
                Helper.WriteOutput(oEx);
                this.PopupMessage = "Save failed with Error:";
                this.PopupSubMessage = oEx.Message;
                this.PopupButtonVisible = true;
                this.PopupWindowOpen = true;
                return false;
            }
        }

        /// <summary>
        /// Opens the gateway picker modally. Nothing changes if it is cancelled. The picked gateway
        /// comes from the picker's view model, which must be its DataContext.
        /// </summary>
        public void BrowseGateways()
        {
            FindGateways f = new FindGateways();
            if (f.ShowDialog() == true)
            {
                Gateway gate = (f.DataContext as FindGatewaysViewModel).SelectedGateway;
                this.SelectedGateway = gate;
                // A gateway taken from the picker is marked read-only. Once set, nothing in this
                // class clears the flag.
                this.IsReadOnly = true;
            }
        }

        /// <summary>
        /// The dialog starts in the folder of the current private key only when that file still
        /// exists; otherwise the dialog uses its own default folder.
        /// </summary>
        private void BrowsePrivateKeyFile()
        {
            OpenFileDialog fd = new OpenFileDialog();
            fd.Title = "Choose SSH private key file";
            fd.Filter = "SSH Private Key Files (*.ppk)|*.ppk|All Files (*.*)|*.*";
            if (!String.IsNullOrWhiteSpace(this.SelectedGateway.SSHClientKey) && System.IO.File.Exists(this.SelectedGateway.SSHClientKey))
                fd.InitialDirectory = new System.IO.FileInfo(this.SelectedGateway.SSHClientKey).Directory.FullName;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // Only an OK result replaces the key path. Cancelling keeps the previous value.
                this.SelectedGateway.SSHClientKey = fd.FileName;
            }
        }
        /// <summary>
        /// Checks run in this order: username and password, then an existing private key file, then
        /// a chosen public key file. Each failed check shows a popup with a button, or for the file
        /// dialog just returns, and no import starts.
        /// </summary>
        private void InstallSSHKeys()
        {
            if (String.IsNullOrWhiteSpace(this.SelectedGateway.User) || String.IsNullOrWhiteSpace(this.SelectedGateway.Password))
            {
                this.PopupMessage = "Missing authentication information";
                this.PopupSubMessage = "You need to specify a valid username and password first";
                this.PopupButtonVisible = true;
                this.PopupWindowOpen = true;
                return;
            }
            // The private key file is used only to pick the folder where the public key dialog
            // opens. Only the chosen public key path is passed to the cmdlet.
            if (!String.IsNullOrWhiteSpace(this.SelectedGateway.SSHClientKey) && System.IO.File.Exists(this.SelectedGateway.SSHClientKey))
            {
                OpenFileDialog fd = new OpenFileDialog();
                fd.Title = "Choose SSH public key file";
                fd.Filter = "SSH Public Key Files (*.*)|*.*|All Files (*.*)|*.*";
                fd.InitialDirectory = new System.IO.FileInfo(this.SelectedGateway.SSHClientKey).Directory.FullName;
                string sPublicKeyFile = null;
                if (fd.ShowDialog() == DialogResult.OK)
                {
                    sPublicKeyFile = fd.FileName;
                }
                else
                {
                    // Cancelling the public key dialog ends the action silently, with no popup.
                    return;
                }
                // The cmdlet runs on a worker thread so the dialog stays responsive.
                // ProgressVisible is switched on and off inside DoWork, around the whole call.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += (s, e) =>
                {
                    this.ProgressVisible = true;
                    Collection<PSObject> PSOutput = null;
                    String sError = null;
                    var paramlist = new Dictionary<string, object>();
                    paramlist.Add("Identity", this.SelectedGateway.Identity);
                    paramlist.Add("KeyFile", sPublicKeyFile);
                    paramlist.Add("UserName", this.SelectedGateway.User);
                    paramlist.Add("UserPassword", this.SelectedGateway.Password);
                    // The gateway's ConnectionTimeout is passed unchanged as the cmdlet's Timeout
                    // parameter.
                    paramlist.Add("Timeout", this.SelectedGateway.ConnectionTimeout);
                    string sCmdletname = "Import-OmSSHKey";
                    try
                    {
                        CmdletHelper.RunCmdlet(sCmdletname, paramlist, out sError, out object oOutput);
                        PSOutput = oOutput as Collection<PSObject>;
                        if (PSOutput != null && PSOutput.Count > 0)
                        {
                            foreach (PSObject objPSObject in PSOutput)
                            {
                                if (objPSObject != null)
                                {
                                    // Output items are matched by exact runtime type name. The
                                    // first non-null item that is a string or exactly
                                    // System.Exception decides the popup, and the loop stops
                                    // there. If no item matches, no popup appears.
                                    if (objPSObject.BaseObject.GetType().ToString().CompareTo("System.String") == 0)
                                    {
                                        // Only the exact string "Success" counts as success. Any
                                        // other string, for example "Failed", is reported as a
                                        // failed import.
                                        if ((string)(objPSObject.BaseObject) == "Success")
                                        {
                                            this.PopupMessage = "Import successful";
                                            this.PopupSubMessage = "";
                                            // The success popup has no button, so it closes by
                                            // itself after 5 seconds.
                                            this.PopupButtonVisible = false;
                                            this.PopupWindowOpen = true;
                                            break;
                                        }
                                        else
                                        {
                                            this.PopupMessage = "Import failed";
                                            this.PopupSubMessage = "";
                                            this.PopupButtonVisible = true;
                                            this.PopupWindowOpen = true;
                                            break;
                                        }
                                    }
                                    // Only the exact type System.Exception matches here; derived
                                    // exception types fall through to the next output item. An
                                    // exception thrown by the call itself goes to the catch below
                                    // instead.
                                    if (objPSObject.BaseObject.GetType().ToString().CompareTo("System.Exception") == 0)
                                    {
                                        this.PopupMessage = "Import failed with Error:";
                                        this.PopupSubMessage = ((System.Exception)(objPSObject.BaseObject)).Message;
                                        this.PopupButtonVisible = true;
                                        this.PopupWindowOpen = true;
                                        break;
                                    }
                                }
                            }
                        }

                    }
                    catch (Exception oEx)
                    {
                        Helper.WriteOutput(oEx);
                        this.PopupMessage = "Import failed with Error:";
                        this.PopupSubMessage = oEx.Message;
                        this.PopupButtonVisible = true;
                        this.PopupWindowOpen = true;
                    }
                    // The progress area is hidden in every case, whether the import succeeded,
                    // failed or produced no matching output.
                    this.ProgressVisible = false;
                };
                worker.RunWorkerAsync();
            }
            else
            {
                this.PopupMessage = "Specify keyfile";
                this.PopupSubMessage = "You need to specify a valid private keyfile first";
                this.PopupButtonVisible = true;
                this.PopupWindowOpen = true;
            }
        }

        /// <summary>
        /// A username is always required. A password is optional when an existing key file is set,
        /// so either kind of credential is enough to start.
        /// </summary>
        private void GetZmqKeys()
        {
            if (String.IsNullOrWhiteSpace(this.SelectedGateway.User))
            {
                this.PopupMessage = "Missing authentication information";
                this.PopupSubMessage = "You need to specify a valid username first";
                this.PopupButtonVisible = true;
                this.PopupWindowOpen = true;
                return;
            }
            // With a blank password, a key path that is set but points to a missing file also
            // fails this check.
            if (String.IsNullOrWhiteSpace(this.SelectedGateway.Password))
            {
                if (String.IsNullOrWhiteSpace(this.SelectedGateway.SSHClientKey) || !System.IO.File.Exists(this.SelectedGateway.SSHClientKey))
                {
                    this.PopupMessage = "Missing authentication information";
                    this.PopupSubMessage = "You need to specify a valid password or keyfile first";
                    this.PopupButtonVisible = true;
                    this.PopupWindowOpen = true;
                    return;
                }
            }

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                this.ProgressVisible = true;
                Collection<PSObject> PSOutput = null;
                String sError = null;
                var paramlist = new Dictionary<string, object>();
                paramlist.Add("Identity", this.SelectedGateway.Identity);
                paramlist.Add("UserName", this.SelectedGateway.User);
                // Each credential is added only when it is usable. When both the key file and the
                // password are present, both are passed.
                if (!String.IsNullOrWhiteSpace(this.SelectedGateway.SSHClientKey) && System.IO.File.Exists(this.SelectedGateway.SSHClientKey))
                {
                    paramlist.Add("UserKeyFile", this.SelectedGateway.SSHClientKey);
                }
                if (!String.IsNullOrWhiteSpace(this.SelectedGateway.Password))
                {
                    paramlist.Add("UserPassword", this.SelectedGateway.Password);
                }
                paramlist.Add("Timeout", this.SelectedGateway.ConnectionTimeout);
                string sCmdletname = "Export-OmZmqKeys";
                try
                {
                    CmdletHelper.RunCmdlet(sCmdletname, paramlist, out sError, out object oOutput);
                    PSOutput = oOutput as Collection<PSObject>;
                    if (PSOutput != null && PSOutput.Count > 0)
                    {
                        foreach (PSObject objPSObject in PSOutput)
                        {
                            if (objPSObject != null)
                            {
                                // Only output whose runtime type name is "TalvoBex.NameValue[]" is
                                // read. Name and Value are taken through reflection, so this
                                // project needs no compile-time reference to that type.
                                if (objPSObject.BaseObject.GetType().ToString().CompareTo("TalvoBex.NameValue[]") == 0)
                                {
                                    foreach (var objKeyPair in ((Array)objPSObject.BaseObject))
                                    {
                                        // Every property of the element is scanned, but only Name
                                        // and Value are kept. A property whose read or ToString
                                        // throws, such as a null Value, is ignored and leaves that
                                        // string null.
                                        PropertyInfo[] kpInfo = objKeyPair.GetType().GetProperties();
                                        string sName = null; string sValue = null;
                                        foreach (PropertyInfo kpItem in kpInfo)
                                        {
                                            try
                                            {
                                                switch (kpItem.Name)
                                                {
                                                    case "Name":
                                                        sName = kpItem.GetValue(objKeyPair, null).ToString();
                                                        break;

                                                    case "Value":
                                                        sValue = kpItem.GetValue(objKeyPair, null).ToString();
                                                        break;
                                                }
                                            }
                                            catch { }
                                        }
                                        // The Name selects which gateway key receives the Value.
                                        // For example, Name "ZmqOmgPublicKey" with Value "abc"
                                        // sets PublicGateKey to "abc". Other names are ignored.
                                        switch (sName)
                                        {
                                            case "ZmqUserPublicKey":
                                                this.SelectedGateway.PublicClientKey = sValue;
                                                break;
                                            case "ZmqUserPrivateKey":
                                                this.SelectedGateway.PrivateClientKey = sValue;
                                                break;
                                            case "ZmqOmgPublicKey":
                                                this.SelectedGateway.PublicGateKey = sValue;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    Helper.WriteOutput(oEx);
                    this.PopupMessage = "Get Keys failed with Error: ";
                    this.PopupSubMessage = oEx.Message;
                    this.PopupButtonVisible = true;
                    this.PopupWindowOpen = true;
                }
                // A successful fetch shows no popup. The only visible results are the updated key
                // properties on SelectedGateway and the progress area being hidden.
                this.ProgressVisible = false;
            };
            worker.RunWorkerAsync();
        }

        #endregion Internal Methods
    }
}
