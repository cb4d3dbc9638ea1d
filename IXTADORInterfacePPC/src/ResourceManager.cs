/*
 * Loads bitmaps, icons and raw streams embedded in a separate Resources.dll in the application
 * folder. The static constructor loads that assembly once, on first use of the class. Each loader
 * builds the manifest name "Resources.<name>" and returns null on any failure instead of throwing.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

using IXTADOR.Core;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Description of ResourceManager.
	/// </summary>
	public class ResourceManager
	{
		public static readonly string res = "Resources";
		public static Assembly asm;
		
		static ResourceManager()
		{
			// If this load throws, every later use of the class fails with
			// TypeInitializationException.
			asm =  Assembly.LoadFrom(Path.Combine(Global.AppPath, res + ".dll"));
		}
		
		public static Bitmap LoadBitmap(string name)
		{
			try{
				// For example, "logo.png" is looked up as "Resources.logo.png".
				return new Bitmap(asm.GetManifestResourceStream(res + "." + name));
			}catch{
				return null;
			}
		}
		
		public static Icon LoadIcon(string name)
		{
			try{
				return new Icon(asm.GetManifestResourceStream(res+ "." + name));
			}catch{
				return null;
			}
		}
		
		public static MemoryStream LoadBitmapAsStream(string name)
		{
			try{
				// A missing resource yields a null stream, and casting null gives null. A stream
				// that is not a MemoryStream makes the cast throw, and the catch then returns
				// null.
				return (MemoryStream)asm.GetManifestResourceStream(res + "." + name);
			}catch{
				return null;
			}
		}
	}
}
