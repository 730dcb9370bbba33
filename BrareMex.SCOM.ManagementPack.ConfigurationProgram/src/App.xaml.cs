using System.Windows;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.View;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram
{
    /// <summary>
    /// The start: loads the settings, then opens the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Style handed to the question message boxes (MessageBoxQuestionStyle in App.xaml).
        /// </summary>
        public Style MessageBoxQuestionStyle
        {
            get { return (Style)Resources["MessageBoxQuestionStyle"]; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Settings.Default.Load();
            MainWindow = ViewHolder.StaticMainView;
            MainWindow.Show();
        }
    }
}
