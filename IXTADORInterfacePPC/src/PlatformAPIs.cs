/*
 * Declares the AlphaBlend export of coredll.dll, which blends a source device context onto a
 * destination using a BlendFunction.
 */
using System;
using System.Runtime.InteropServices;
using IXTADOR.Core;

namespace IXTADOR.Interface.PPC
{
	public class PlatformAPIs
	{
		[DllImport("coredll.dll")]
		public static extern int AlphaBlend(IntPtr hdcDest,
			int xDest, int yDest, int cxDest, int cyDest,
			IntPtr hdcSrc,
			int xSrc, int ySrc, int cxSrc, int cySrc,
			BlendFunction blendFunction);
	}
}
