using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace BrareMex.SCOM.ManagementPack.ConfigurationProgram.Properties
{
    /// <summary>
    /// Saves and restores a window's placement (position, size, normal/maximized) as an XML string
    /// for Settings.MainWindowPlacement, through the Windows placement calls of user32.
    /// </summary>
    public static class WindowPlacement
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        /// <summary>
        /// Applies a placement written by GetPlacement. Nothing happens for an empty or unreadable
        /// string. A window saved minimized comes back in its normal state.
        /// </summary>
        public static void SetPlacement(this Window window, string placementXml)
        {
            if (string.IsNullOrEmpty(placementXml))
                return;
            try
            {
                WINDOWPLACEMENT placement;
                using (StringReader reader = new StringReader(placementXml))
                {
                    placement = (WINDOWPLACEMENT)serializer.Deserialize(reader);
                }
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
                SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            }
            catch (InvalidOperationException)
            {
                // Not a placement written by GetPlacement: the window keeps its own.
            }
        }

        /// <summary>
        /// The window's placement as an XML string for SetPlacement.
        /// </summary>
        public static string GetPlacement(this Window window)
        {
            WINDOWPLACEMENT placement;
            GetWindowPlacement(new WindowInteropHelper(window).Handle, out placement);
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, placement);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Moves the window so that it lies within the virtual screen (all displays), shrinking it
        /// to the screen's size if it is larger.
        /// </summary>
        public static void MoveIntoView(this Window window)
        {
            double left = SystemParameters.VirtualScreenLeft;
            double top = SystemParameters.VirtualScreenTop;
            double width = SystemParameters.VirtualScreenWidth;
            double height = SystemParameters.VirtualScreenHeight;

            if (window.Width > width)
                window.Width = width;
            if (window.Height > height)
                window.Height = height;
            if (window.Left + window.Width > left + width)
                window.Left = left + width - window.Width;
            if (window.Top + window.Height > top + height)
                window.Top = top + height - window.Height;
            if (window.Left < left)
                window.Left = left;
            if (window.Top < top)
                window.Top = top;
        }
    }
}
