/*
 * Backs the logs view. FillList loads the available log entries into the bound collection, and
 * ShowLog opens the selected log file in an external program. ShowLog first tries a program
 * located through Windows Installer by component code. If that program can't be located or
 * started, it falls back to Notepad. Each launch waits up to two seconds before returning, and
 * errors are written through Helper.WriteOutput instead of being shown.
 */
namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using Helpers;
    using Xceed.Wpf.Toolkit;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using System.Management.Automation;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.View;
    using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;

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
    public class LogsViewModel : ViewModelBase
    {
        #region Local variables
        /// <summary>
        /// Bound list of logs; FillList replaces it as a whole.
        /// </summary>
        private ObservableCollection<Log> m_lstLogDisplay;

        private Log m_selectedLog;

        #endregion

        #region Constructor

        public LogsViewModel()
        {
            // In the designer the list gets four sample entries: two config logs and two
            // state-interface logs with group names, so grouped layouts can be previewed. At run
            // time it stays null until FillList runs.
            if (IsInDesignMode)
            {
                // Code runs in Blend --> create design time data.
                LogListDisplay = new ObservableCollection<Log>();
                LogListDisplay.Add(new Log { Name = "config Log1", Date = DateTime.Now, DisplayName = "Log1", LogType = LogType.Config, Path = @"c:\Temp" });
                LogListDisplay.Add(new Log { Name = "config Log2", Date = DateTime.Now, DisplayName = "Log2", LogType = LogType.Config, Path = @"c:\Temp" });
                LogListDisplay.Add(new Log { Name = "state 1 Log3", Date = DateTime.Now, DisplayName = "Log3", GroupName= "state 1", LogType = LogType.StateInterface, Path = @"c:\Temp" });
                LogListDisplay.Add(new Log { Name = "state 2 Log4", Date = DateTime.Now, DisplayName = "Log4", GroupName = "state 2", LogType = LogType.StateInterface, Path = @"c:\Temp" });
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the LogListDisplay property.
        /// </summary>
        public ObservableCollection<Log> LogListDisplay
        {
            get
            {
                return m_lstLogDisplay;
            }
            set
            {
                if (m_lstLogDisplay == value)
                    return;

                ObservableCollection<Log> oldValue = m_lstLogDisplay;
                m_lstLogDisplay= value;

                // Trigger event to update observers
                this.RaisePropertyChanged(() => LogListDisplay);
            }
        }

        /// <summary>
        /// Gets the SelectedLog property.
        /// </summary>
        public Log SelectedLog
        {
            get
            {
                return m_selectedLog;
            }
            set
            {
                if (m_selectedLog == value)
                    return;

                Log oldValue = m_selectedLog;
                m_selectedLog = value;

                // Trigger event to update observers
                this.RaisePropertyChanged( () => SelectedLog);

            }
        }
        #endregion

        #region Methods

        public override void Cleanup()
        {
            // Clean up if needed

            base.Cleanup();
        }

        public void FillList()
        {
            // Fill the Log list display
            try
            {
                // Builds a new collection from LogList.GetFiles() on each call. If that throws,
                // the error is logged and the previous collection stays bound.
                LogListDisplay = new ObservableCollection<Log>(LogList.GetFiles());
            }

            catch (Exception e)
            {
                BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);
            }
        }

        /// <summary>
        /// Needs a selected log whose Path exists as a file; otherwise it returns without any
        /// message.
        /// </summary>
        public void ShowLog()
        {
           
                Log objLog = SelectedLog;
                if (objLog == null)
                    return;
                
                // Path not there?
                if (File.Exists(objLog.Path) == false)
                    return;

                string sPath = null;
                // When the helper returns true, sPath is used as the program to start.
                if (Helpers.MsiInterop.MsiLocateComponent("{088A7886-E25E-434E-A349-1A1FF5C28F2D}", out sPath) == true)
                {
                    using (Process proc1 = new Process())
                    {
                        // The log path is passed to the located program as a single argument.
                        ProcessStartInfo psi1 = new ProcessStartInfo(sPath, new[] { objLog.Path });
                        proc1.StartInfo = psi1;
                        proc1.EnableRaisingEvents = true;
                        try
                        {
                            Helper.WriteOutput("Logs: " + psi1.FileName);
                            if (proc1.Start())
                            {
                                // Waits at most 2 s on the calling thread and then returns
                                // whatever state the program is in, so the Notepad fallback is
                                // skipped after a successful start.
                                proc1.WaitForExit(2000);
                                return;
                            }
                            else
                                Helper.WriteOutput("Logs: start syslogwin failed");
                        }
                        catch (Exception e)
                        {
                            // A failed or throwing start is only logged; control then falls
                            // through to the Notepad fallback.
                            BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);

                        }
                    }
                }
                // Reached when the component isn't located or its program didn't start. Disposing
                // the Process afterwards releases only the handle, so the launched editor keeps
                // running.
                using (Process proc2 = new Process())
                {
                    ProcessStartInfo psi2 = new ProcessStartInfo("notepad.exe", new[] { objLog.Path });
                    proc2.StartInfo = psi2;
                    proc2.EnableRaisingEvents = true;

                    try
                    {
                        Helper.WriteOutput("Logs: " + psi2.FileName);
                        // The log path is passed as one argument, so a path containing spaces
                        // reaches the program whole.
                        if (proc2.Start())
                            proc2.WaitForExit(2000);
                        else
                            Helper.WriteOutput("Logs: start notepad failed");
                    }
                    catch (Exception e)
                    {
                        BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.Helper.WriteOutput(e);

                    }
                }
        }



        #endregion
    }
}
