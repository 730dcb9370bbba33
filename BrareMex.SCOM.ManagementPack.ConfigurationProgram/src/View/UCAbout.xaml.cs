using System.Windows.Controls;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.View
{
    /// <summary>
    /// Interaction logic for UCAbout.xaml
    /// </summary>
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
        }
    }
}
