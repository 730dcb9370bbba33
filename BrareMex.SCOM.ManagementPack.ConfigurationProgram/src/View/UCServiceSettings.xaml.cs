/*
 * Code-behind of the settings screen; it only builds the control from its XAML.
 */
using System.Windows.Controls;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for UCServiceSettings.xaml
    /// </summary>
    public partial class ServiceSettings : UserControl
    {
        public ServiceSettings()
        {
            InitializeComponent();
        }
    }
}
