using GalaSoft.MvvmLight;
using BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.ViewModel
{
    /// <summary>
    /// The settings screen: where the program keeps its data and its logs.
    /// </summary>
    public class ServiceSettingsViewModel : ViewModelBase
    {
        public string AppDataPath
        {
            get { return Settings.Default.AppDataPath; }
        }

        public string AppLogPath
        {
            get { return Settings.Default.AppLogPath; }
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
