// Stands in for the MessageBox of Xceed.Wpf.Toolkit (Extended WPF Toolkit), which no package
// registry serves: only the member that BrareMexConfig calls, handing the work on to System.Windows.MessageBox.
// Compiled only into BrareMex.SCOM.ManagementPack.ConfigurationProgram.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
	public static class MessageBox
	{
		/// <summary>
		/// Shows a modal message box and returns the button pressed. The style has no counterpart
		/// in the system message box, so it is not applied.
		/// </summary>
		public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult, Style messageBoxStyle)
		{
			return System.Windows.MessageBox.Show(messageText, caption, button, icon, defaultResult);
		}
	}
}
