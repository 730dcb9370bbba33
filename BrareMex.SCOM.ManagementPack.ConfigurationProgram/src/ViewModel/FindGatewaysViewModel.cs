/*
 * FindGateways runs the cmdlet through CmdletHelper on a BackgroundWorker, turns each returned
 * record into a Gateway of string fields, and swaps the result into GatewayListDisplay when the
 * worker completes. The dialog starts a search from its Loaded handler, so the completion runs
 * back on that UI thread. ProgressVisible is both the busy indicator and the guard against a
 * second search. OKCommand and CancelCommand close the window passed as their parameter by setting
 * its DialogResult, and the chosen row stays in SelectedGateway for the caller to read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    /// <summary>
    /// Lists the gateways that answer Get-OmAllBoxes -FullInfo, one Gateway per box (Identity is
    /// the serial number), for the Find Gateways dialog.
    /// </summary>
    public class FindGatewaysViewModel : ViewModelBase
    {
        /// <summary>
        /// The list starts empty rather than null, so the grid has a list to show before the first
        /// search ends.
        /// </summary>
        private ObservableCollection<Gateway> m_lstGatewayDisplay = new ObservableCollection<Gateway>();
        private Gateway m_selectedGateway;
        private bool m_bProgressVisible;

        public ObservableCollection<Gateway> GatewayListDisplay
        {
            get { return m_lstGatewayDisplay; }
            set
            {
                // Each completed search hands over a new collection, so this check never skips
                // that change.
                if (m_lstGatewayDisplay == value)
                    return;
                m_lstGatewayDisplay = value;
                RaisePropertyChanged(() => GatewayListDisplay);
            }
        }

        public Gateway SelectedGateway
        {
            get { return m_selectedGateway; }
            set
            {
                if (m_selectedGateway == value)
                    return;
                m_selectedGateway = value;
                RaisePropertyChanged(() => SelectedGateway);
            }
        }

        public bool ProgressVisible
        {
            get { return m_bProgressVisible; }
            set
            {
                // Unlike the other setters, every set raises the notice, even for the same value.
                m_bProgressVisible = value;
                RaisePropertyChanged(() => ProgressVisible);
            }
        }

        private RelayCommand<Window> m_cmdOK;
        /// <summary>
        /// Closes the dialog; its result is true only when a gateway is chosen.
        /// </summary>
        public RelayCommand<Window> OKCommand
        {
            get
            {
                // The command is built on first read and cached, so every binding gets the same
                // instance.
                return m_cmdOK ?? (m_cmdOK = new RelayCommand<Window>(p =>
                {
                    // With no window passed, the command does nothing; setting DialogResult closes
                    // a window shown with ShowDialog.
                    if (p != null)
                        p.DialogResult = (this.SelectedGateway != null);
                }));
            }
        }

        private RelayCommand<Window> m_cmdCancel;
        public RelayCommand<Window> CancelCommand
        {
            get
            {
                return m_cmdCancel ?? (m_cmdCancel = new RelayCommand<Window>(p =>
                {
                    if (p != null)
                        p.DialogResult = false;
                }));
            }
        }

        /// <summary>
        /// Runs Get-OmAllBoxes on a worker thread and replaces the list with the boxes found. A
        /// search already running is left to finish.
        /// </summary>
        public void FindGateways()
        {
            // The flag is set here and cleared only in the completion handler, so two searches
            // never overlap.
            if (this.ProgressVisible)
                return;
            this.ProgressVisible = true;
            // The selection from the previous list is dropped as soon as a new search starts.
            this.SelectedGateway = null;
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                // The list is built on the worker thread and handed over through e.Result, so the
                // bound list is never filled from that thread.
                ObservableCollection<Gateway> found = new ObservableCollection<Gateway>();
                try
                {
                    string sError;
                    object oOutput;
                    var paramlist = new Dictionary<string, object>();
                    paramlist.Add("FullInfo", true);
                    CmdletHelper.RunCmdlet("Get-OmAllBoxes", paramlist, out sError, out oOutput);
                    // Output that is not a Collection<PSObject> is skipped, and the search ends
                    // with an empty list.
                    Collection<PSObject> PSOutput = oOutput as Collection<PSObject>;
                    if (PSOutput != null)
                    {
                        foreach (PSObject objPSObject in PSOutput)
                        {
                            if (objPSObject == null)
                                continue;
                            // The boxes come as one array of records with IPAddress, SerialNumber,
                            // Name, Version and Channels.
                            IEnumerable boxes = objPSObject.BaseObject as Array ?? new object[] { objPSObject.BaseObject };
                            // A base object that is not an array is wrapped as a single element,
                            // so one record gives one gateway and an array of three gives three.
                            foreach (object box in boxes)
                            {
                                PSObject oBox = PSObject.AsPSObject(box);
                                Gateway gateway = new Gateway();
                                // Every field goes through BoxValue, so a missing or null property
                                // leaves that field null instead of throwing.
                                gateway.Identity = BoxValue(oBox, "SerialNumber");
                                gateway.Name = BoxValue(oBox, "Name");
                                gateway.IPAddress = BoxValue(oBox, "IPAddress");
                                gateway.Version = BoxValue(oBox, "Version");
                                gateway.Channels = BoxValue(oBox, "Channels");
                                found.Add(gateway);
                            }
                        }
                    }
                }
                catch (Exception oEx)
                {
                    // The gateways added before the failure are still returned.
                    Helper.WriteOutput(oEx);
                }
                // The result is set after the catch, so the completion always gets a collection,
                // which is empty when nothing came back.
                e.Result = found;
            };
            worker.RunWorkerCompleted += (s, e) =>
            {
                // The fallback keeps GatewayListDisplay from ever becoming null.
                this.GatewayListDisplay = e.Result as ObservableCollection<Gateway> ?? new ObservableCollection<Gateway>();
                // The flag is cleared only after the new list is in place, and from then on a new
                // search may start.
                this.ProgressVisible = false;
            };
            // The call returns at once, and the dialog stays responsive while the cmdlet runs.
            worker.RunWorkerAsync();
        }

        private static string BoxValue(PSObject box, string name)
        {
            // The indexer gives null for a name the record lacks; a value that is not a string is
            // turned into text, so an integer 4 becomes "4".
            PSPropertyInfo property = box.Properties[name];
            if (property == null || property.Value == null)
                return null;
            return property.Value.ToString();
        }
    }
}
