using System.Runtime.InteropServices;
using System.Text;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Helpers
{
    /// <summary>
    /// Calls into the Windows Installer (msi.dll).
    /// </summary>
    public static class MsiInterop
    {
        private const int INSTALLSTATE_LOCAL = 3;
        private const int INSTALLSTATE_SOURCE = 4;
        private const int INSTALLSTATE_MOREDATA = -3;

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiLocateComponentW")]
        private static extern int MsiLocateComponent(string szComponent, StringBuilder lpPathBuf, ref int pcchBuf);

        /// <summary>
        /// Finds the key path of an installed component, given its component code. True and the
        /// path when the component is installed locally or to run from source; false and null
        /// otherwise.
        /// </summary>
        public static bool MsiLocateComponent(string component, out string path)
        {
            path = null;
            int length = 260;
            StringBuilder buffer = new StringBuilder(length);
            int state = MsiLocateComponent(component, buffer, ref length);
            if (state == INSTALLSTATE_MOREDATA)
            {
                length++;
                buffer = new StringBuilder(length);
                state = MsiLocateComponent(component, buffer, ref length);
            }
            if (state == INSTALLSTATE_LOCAL || state == INSTALLSTATE_SOURCE)
            {
                path = buffer.ToString();
                return true;
            }
            return false;
        }
    }
}
