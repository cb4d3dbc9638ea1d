using System;
using System.Drawing;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace IXTADOR.Interface.PPC
{
    public sealed class GradientFill
    {
        /// <summary>
        /// Drawing direction.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight = 0,
            TopToBottom = 1,
        }

        /// <summary>
        /// Fills the specified graphics' rectangle with an gradient colors.
        /// </summary>
        /// <param name="gr">The graphics to draw.</param>
        /// <param name="rc">Rectangle to fill.</param>
        /// <param name="startColor">The color from which to start the fill.</param>
        /// <param name="endColor">The color to end the fill.</param>
        /// <param name="fillDir">Fill direction.</param>
        /// <returns>True on success, false on error.</returns>
        public static bool Fill(Graphics gr, Rectangle rc, Color startColor, Color endColor, FillDirection fillDir)
        {
            // Two vertices, the top-left one with the start colour and the bottom-right one with
            // the end colour. The single GRADIENT_RECT joins vertex 0 to vertex 1.
            Win32.TRIVERTEX[] tv = new Win32.TRIVERTEX[2];
            tv[0] = new Win32.TRIVERTEX(rc.X, rc.Y, startColor);
            tv[1] = new Win32.TRIVERTEX(rc.Right, rc.Bottom, endColor);
            Win32.GRADIENT_RECT[] gr_rect = { new Win32.GRADIENT_RECT(0, 1) };

            // The raw device context is used for the native call and must be released before the
            // Graphics is used again.
            IntPtr hdc = gr.GetHdc();
            // The enum values are passed straight through as the Win32 mode: 0 is horizontal and 1
            // is vertical.
            bool result = Win32.GradientFill(hdc, tv, (uint)tv.Length, gr_rect, (uint)gr_rect.Length, (uint)fillDir);
            // A failure only asserts in debug builds. Otherwise the caller just gets false.
            Debug.Assert(result, string.Format("GradientFill failed: {0}", Marshal.GetLastWin32Error()));
            gr.ReleaseHdc(hdc);
            return result;
        }
    }
}
