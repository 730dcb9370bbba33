/*
 * Holds the main window's progress display state and its view-switching command. Each progress
 * field is exposed through a property that raises change notification. The message, bar and
 * min/max visibility properties each combine their own flag with the master ProgressVisible flag,
 * so toggling the master updates all three. SwitchViewCommand sends the requested view name
 * through ChangeMainScreenMessage when it differs from currentView, and Cleanup releases the
 * cmdlet helper's resources and the shared log held by Helper.
 */
using System;
using System.Windows;
using Microsoft.Win32;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using static BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources.AppMessages;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.View;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.SharedResources;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Model;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Constructor
        #region Init Fields
        /// <summary>
        /// The defaults give a 0 to 100 range with a continuous bar and with the message and bar
        /// enabled, but nothing is visible until ProgressVisible is set.
        /// </summary>
        private int m_iProgressMin;
        private int m_iProgressMax = 100;
        private int m_iProgressValue;
        private string m_sProgressMessage = "In Progress";
        /// <summary>
        /// This is the master flag and it starts false; each sub-visibility getter ANDs its own
        /// flag with it.
        /// </summary>
        private bool m_bProgressVisible;
        private bool m_bProgressMessageVisible = true;
        private bool m_bProgressBarVisible = true;
        /// <summary>
        /// Min/max labels start disabled, so they stay hidden even when ProgressVisible turns on.
        /// </summary>
        private bool m_bProgressMinMaxVisible;
        private bool m_bProgressContinuous = true;
        #endregion

        public MainViewModel()
        {

        }
        #endregion

        /// <summary>
        /// The shared log is disposed and then set to null, so a repeated Cleanup skips Dispose;
        /// base.Cleanup runs last, after the helpers are released.
        /// </summary>
        public override void Cleanup()
        {
            BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers.CmdletHelper.FreeResources();
            if (Helpers.Helper.g_log != null)
            {
                Helpers.Helper.g_log.Dispose();
            }
            Helpers.Helper.g_log = null;
            base.Cleanup();
        }

        #region Progress Extensions
        public int ProgressMin
        {
            get
            {
                return m_iProgressMin;
            }
            set
            {
                m_iProgressMin = value;
                // Min, max and value are stored as given; nothing here keeps ProgressValue between
                // ProgressMin and ProgressMax.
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

        public bool ProgressVisible
        {
            get
            {
                return m_bProgressVisible;
            }
            set
            {
                // The three sub-visibility getters depend on this flag, so they are notified too;
                // without that, bound elements would keep their old visibility.
                m_bProgressVisible = value;
                RaisePropertyChanged(() => ProgressVisible);
                RaisePropertyChanged(() => ProgressMessageVisible);
                RaisePropertyChanged(() => ProgressBarVisible);
                RaisePropertyChanged(() => ProgressMinMaxVisible);
            }
        }

        public bool ProgressMessageVisible
        {
            get
            {
                // For example, a true flag with ProgressVisible false gives false, because both
                // must be true.
                return m_bProgressMessageVisible && ProgressVisible;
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
                return m_bProgressBarVisible && ProgressVisible;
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
                return m_bProgressMinMaxVisible && ProgressVisible;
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
        #endregion

        #region Main Actions
        #region View Switching
        /// <summary>
        /// These are plain auto-properties without change notification, and SwitchView only reads
        /// currentView.
        /// </summary>
        public string currentView { get; set; }
        public string nextView { get; set; }

        #region StringVar: S_SELECTEDTREEPATH
        /// <summary>
        /// Starts at "Gateways"; the setter raises a change only when the value differs.
        /// </summary>
        private string m_sSelectedTreePath = "Gateways";
        public string SelectedTreePath
        {
            get { return m_sSelectedTreePath; }
            set
            {
                if (value != m_sSelectedTreePath)
                {
                    m_sSelectedTreePath = value;
                    RaisePropertyChanged(() => SelectedTreePath);
                }
            }
        }

        #endregion

        /// <summary>
        /// Only sends the message, and asking for the current view sends nothing; the screen change
        /// itself is left to whatever receives ChangeMainScreenMessage.
        /// </summary>
        private void SwitchView(string viewName)
        {
            if (currentView != viewName)
            {
                ChangeMainScreenMessage.Send(viewName);
            }
        }

        private RelayCommand<string> switchViewCommand;
        public RelayCommand<string> SwitchViewCommand
        {
            get
            {
                // The command is created on first access and then reused, so every binding gets
                // the same command instance.
                if (switchViewCommand == null)
                {
                    switchViewCommand = new RelayCommand<string>(SwitchView);
                }
                return switchViewCommand;
            }
        }
        #endregion
        #endregion
    }
}
