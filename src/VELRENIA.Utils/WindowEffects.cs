/*
 * Gives a WPF window a DWM glass look by making its composition background transparent and
 * extending the native frame into its client area, with margins taken from the window size and
 * scaled by the screen DPI. When DwmApi.dll cannot be loaded, the application's main window is
 * painted white instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;
using System.Drawing;
using System.Windows.Media;

namespace VELRENIA.Utils
{
    public static class WindowEffects
    {

        public static void GlassEffect(Window window)
        {
            try
            {
                // The window must already have an HWND, since the handle is zero before it is
                // shown.
                IntPtr mainWindowPtr = new WindowInteropHelper(window).Handle;

                HwndSource mainWindowSrc = HwndSource.FromHwnd(mainWindowPtr);

                mainWindowSrc.CompositionTarget.BackgroundColor = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);

                Graphics windowGraphics = System.Drawing.Graphics.FromHwnd(mainWindowPtr);
                float dpiX = windowGraphics.DpiX;
                float dpiY = windowGraphics.DpiY;

                NonClientRegionAPI.MARGINS margins;
                // Dividing by 96 gives the DPI scale: at 144 DPI a 400-wide window gets a right
                // margin of 600, and the bottom margin of 5 becomes 8.
                margins.cxLeftWidth = Convert.ToInt32(0 * (dpiX / 96));
                margins.cxRightWidth = Convert.ToInt32((window.Width) * (dpiX / 96));
                margins.cyTopHeight = Convert.ToInt32((window.Height) * (dpiX / 96));
                margins.cyBottomHeight = Convert.ToInt32(5 * (dpiX / 96));
                
                int returnVal = NonClientRegionAPI.DwmExtendFrameIntoClientArea(mainWindowSrc.Handle, ref margins);
            }

            catch (DllNotFoundException)
            {
                Application.Current.MainWindow.Background = System.Windows.Media.Brushes.White;
            }
        }

        public class NonClientRegionAPI
        {
            [DllImport("DwmApi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
            public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS pMarInset);

            /// <summary>
            /// Fields must stay in this left, right, top, bottom order to match the native MARGINS
            /// layout.
            /// </summary>
            public struct MARGINS
            {
                public int cxLeftWidth;
                public int cxRightWidth;
                public int cyTopHeight;
                public int cyBottomHeight;
            }
        }
    }
}
