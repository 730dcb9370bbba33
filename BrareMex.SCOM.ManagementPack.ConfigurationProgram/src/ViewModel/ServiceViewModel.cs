/*
 * Watches and controls the Windows service named "HealthService" for the configuration UI.
 * StartServiceQueryThread starts a thread that calls QueryService about once a second.
 * QueryService sets IsServiceInstalled, the numeric ServiceState (1 running, 2 stopped, 3 pending
 * or paused) and ServiceStateText, and the UI binds to these. StartService, StopService and
 * RestartService act only when the latest poll found the service, and StartServiceQueryThread also
 * derives LicenseStateText from license values on Helper. StopServiceQueryThread, called from
 * Cleanup, ends the poller and waits for it.
 */
using System;
using System.Threading;
using System.Windows;
using System.ServiceProcess;
using GalaSoft.MvvmLight;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    public class ServiceViewModel : ViewModelBase
    {
        #region Constructor
        /// <summary>
        /// Polling does not begin here; IsServiceInstalled stays false, and the service actions do
        /// nothing, until QueryService has run.
        /// </summary>
        public ServiceViewModel()
        {
        }
        #endregion

        /// <summary>
        /// Stops and joins the poller before base cleanup, so no query runs afterwards.
        /// </summary>
        public override void Cleanup()
        {
            StopServiceQueryThread();
            base.Cleanup();
        }

        #region Service Actions

        public void StartService()
        {
            if (IsServiceInstalled)
            {
                try
                {
                    using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("HealthService"))
                    {
                        // Start returns without waiting for Running, and any failure, such as the
                        // service already running, is swallowed.
                        service.Start();
                    }
                }
                catch
                {
                }
            }
        }

        public void StopService()
        {
            if (IsServiceInstalled)
            {
                try
                {
                    // The wait screen is closed on both the success and the exception path. Stop
                    // returns without waiting for Stopped, and a service that cannot stop is left
                    // as it is.
                    ShowWaitScreen.Send();
                    using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("HealthService"))
                    {
                        if (service.CanStop)
                        {
                            service.Stop();
                        }
                    }
                    CloseWaitScreen.Send();
                }
                catch
                {
                    CloseWaitScreen.Send();
                }
            }
        }

        /// <summary>
        /// While the service is in StopPending, Start waits for Stopped, at most 30 seconds, so that
        /// it is not requested while the service is still stopping.
        /// </summary>
        public void RestartService()
        {
            // StopService does not wait, so the status is often still StopPending here. If the
            // status read or the wait fails, the error is swallowed and StartService is still
            // attempted.
            StopService();
            try
            {
                using (ServiceController service = new ServiceController("HealthService"))
                {
                    if (service.Status == ServiceControllerStatus.StopPending)
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
            catch
            {
            }
            StartService();
        }

        public void QueryService()
        {
            bool bServiceInstalled = false;
            // The installed check scans all services for an exact, case-sensitive name match.
            ServiceController[] services = ServiceController.GetServices();
            foreach (ServiceController service in services)
            {
                if (service.ServiceName == "HealthService")
                {
                    bServiceInstalled = true;
                    break;
                }
            }
            if (bServiceInstalled)
            {
                IsServiceInstalled = true;
                try
                {
                    using (System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController("HealthService"))
                    {
                        switch (service.Status)
                        {
                            case System.ServiceProcess.ServiceControllerStatus.Running:
                                ServiceState = 1;
                                ServiceStateText = "Service running";
                                break;
                            case System.ServiceProcess.ServiceControllerStatus.Stopped:
                                ServiceState = 2;
                                ServiceStateText = "Service stopped";
                                break;
                            case System.ServiceProcess.ServiceControllerStatus.StartPending:
                            case System.ServiceProcess.ServiceControllerStatus.StopPending:
                            case System.ServiceProcess.ServiceControllerStatus.ContinuePending:
                            case System.ServiceProcess.ServiceControllerStatus.PausePending:
                            // Paused is grouped with the pending states under code 3, so
                            // ServiceStateImageConverter shows the stopped image for it.
                            case System.ServiceProcess.ServiceControllerStatus.Paused:
                                ServiceStateText = "Service pending";
                                ServiceState = 3;
                                break;
                            default:
                                ServiceStateText = "Service not installed";
                                ServiceState = 0;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On error the state and text keep their previous values; only the exception
                    // is logged.
                    Helpers.Helper.WriteOutput(ex);
                }
            }
            else
            {
                IsServiceInstalled = false;
                // ServiceState is not reset here, so it keeps whatever code the last successful
                // query set.
                ServiceStateText = "Not Running, Service not installed";
            }
        }

        private void QueryServiceLoop()
        {
            // The flag and the reference are both tested on every pass, so StopServiceQueryThread
            // ends the loop within about one sleep plus one query. QueryService runs on this
            // thread, so its property changes are raised off the UI thread.
            while (QueryServiceThread != null && RunQueryServiceThread)
            {
                if (QueryServiceThread.IsAlive)
                    QueryService();
                Thread.Sleep(1000);
            }
        }

        public void StartServiceQueryThread()
        {
            // The flag is set before the thread starts, so the loop's first test passes. The
            // thread keeps IsBackground false, so it keeps the process alive until
            // StopServiceQueryThread runs.
            RunQueryServiceThread = true;
            QueryServiceThread = new Thread(new ThreadStart(QueryServiceLoop));
            QueryServiceThread.Start();
            // Get License state
            Settings mPSettings = new Settings();
            mPSettings.Load();
            // The license checks run in order, and the first match sets the text and returns. A
            // free license leaves LicenseStateText unchanged, which is null if it was never set.
            if (Helpers.Helper.LicenseFree == true)
            {
                return;
            }
            // Anything other than true counts as not activated.
            if (Helpers.Helper.LicenseEnabled != true)
            {
                LicenseStateText = "MP License not activated";
                return;
            }
            // A limit strictly between DateTime.MinValue and DateTime.MaxValue is shown as a date.
            // A null limit, and those two bounds, fall through to the user-count checks.
            if (Helpers.Helper.LicenseDateLimit > DateTime.MinValue && Helpers.Helper.LicenseDateLimit < DateTime.MaxValue)
            {
                LicenseStateText = "MP will stop working on " + Helpers.Helper.LicenseDateLimit.Value.ToLongDateString();
                return;
            }
            // Negative means unlimited, positive is a user count and zero means none; for example,
            // 25 gives "Limited (25) user license activated".
            if (Helpers.Helper.LicenseMaxUsers < 0)
            {
                LicenseStateText = "Unlimited user license activated";
                return;
            }
            if (Helpers.Helper.LicenseMaxUsers > 0)
            {
                LicenseStateText = "Limited (" + Helpers.Helper.LicenseMaxUsers.ToString() + ") user license activated";
                return;
            }
            if (Helpers.Helper.LicenseMaxUsers == 0)
            {
                LicenseStateText = "No user license activated";
                return;
            }
        }

        public void StopServiceQueryThread()
        {
            // The flag is cleared first and the reference nulled last. The loop tests both, so
            // either ends it; Join waits for that, so no old loop runs beside a new one.
            RunQueryServiceThread = false;
            if (QueryServiceThread != null)
            {
                // Join has no timeout and blocks the caller until the loop notices the cleared
                // flag, which can take a second or more.
                QueryServiceThread.Join();
            }
            QueryServiceThread = null;
        }
        #endregion

        #region Properties
        #region IsServiceInstalled
        public const string IsServiceInstalledPropertyName = "IsServiceInstalled";

        /// <summary>
        /// The property-name constants feed RaisePropertyChanged. The setters return early on an
        /// equal value, so assigning the same value raises no event.
        /// </summary>
        private bool _isServiceInstalled = false;
        public bool IsServiceInstalled
        {
            get
            {
                return _isServiceInstalled;
            }

            set
            {
                if (_isServiceInstalled == value)
                {
                    return;
                }
                _isServiceInstalled = value;
                RaisePropertyChanged(IsServiceInstalledPropertyName);
            }
        }
        #endregion

        #region ServiceState
        public const string ServiceStatePropertyName = "ServiceState";

        /// <summary>
        /// Stays 0 until a query sets 1, 2 or 3, and ServiceStateImageConverter maps these codes to
        /// images.
        /// </summary>
        private int _serviceState = 0;
        public int ServiceState
        {
            get
            {
                return _serviceState;
            }

            set
            {
                if (_serviceState == value)
                {
                    return;
                }
                _serviceState = value;
                RaisePropertyChanged(ServiceStatePropertyName);
            }
        }
        #endregion

        #region ServiceStateText
        public const string ServiceStateTextPropertyName = "ServiceStateText";

        private string _serviceStateText;
        public string ServiceStateText
        {
            get
            {
                return _serviceStateText;
            }

            set
            {
                if (_serviceStateText == value)
                {
                    return;
                }
                _serviceStateText = value;
                RaisePropertyChanged(ServiceStateTextPropertyName);
            }
        }
        #endregion

        #region LicenseState
        public const string LicenseStateTextPropertyName = "LicenseStateText";

        private string _licenseStateText;
        public string LicenseStateText
        {
            get
            {
                return _licenseStateText;
            }

            set
            {
                if (_licenseStateText == value)
                {
                    return;
                }
                _licenseStateText = value;
                RaisePropertyChanged(LicenseStateTextPropertyName);
            }
        }
        #endregion

        #region QueryServiceThread
        public const string QueryServiceThreadPropertyName = "QueryServiceThread";

        /// <summary>
        /// Set by StartServiceQueryThread and set back to null by StopServiceQueryThread after the
        /// join.
        /// </summary>
        private Thread _queryServiceThread = null;
        public Thread QueryServiceThread
        {
            get
            {
                return _queryServiceThread;
            }

            set
            {
                if (_queryServiceThread == value)
                {
                    return;
                }
                _queryServiceThread = value;
                RaisePropertyChanged(QueryServiceThreadPropertyName);
            }
        }
        #endregion

        #region RunQueryServiceThread
        public const string RunQueryServiceThreadPropertyName = "RunQueryServiceThread";

        /// <summary>
        /// Starts true, but StartServiceQueryThread sets it again anyway; the loop exits once it is
        /// false.
        /// </summary>
        private bool _runQueryServiceThread = true;
        public bool RunQueryServiceThread
        {
            get
            {
                return _runQueryServiceThread;
            }

            set
            {
                if (_runQueryServiceThread == value)
                {
                    return;
                }
                _runQueryServiceThread = value;
                RaisePropertyChanged(RunQueryServiceThreadPropertyName);
            }
        }
        #endregion
        #endregion
    }
}
