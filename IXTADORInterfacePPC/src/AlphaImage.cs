/*
 * Wraps an imaging-factory IImage so that a picture from a file or an embedded resource can be
 * drawn onto a Graphics surface through its device context. Each creation path makes a new factory
 * and gets an IImage from it. It then hands that image to SetImage, which reads the pixel size
 * once and keeps it for Size and for the Point overload of Draw.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.IO;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
	public sealed class AlphaImage
	{

		private IImage _image;
		private Size _size;

		public static AlphaImage CreateFromFile(string path)
		{
			AlphaImage ai = new AlphaImage();
			ai.SetImage(CreateIImageFromFile(path));
			return ai;
		}

		private AlphaImage()
		{
		}

		public AlphaImage(string resName)
		{
			// The resource name is built as ResourceManager.res + "." + resName. Unlike
			// CreateFromAssemblyResource, this constructor lets a missing resource or a load error
			// propagate to the caller.
			SetImage(CreateIImageFromAssemblyResource(ResourceManager.asm, ResourceManager.res+"."+resName));
		}

		public static AlphaImage CreateFromAssemblyResource(Assembly assembly, string resourceName)
		{
			try
			{
				AlphaImage ai = new AlphaImage();
				ai.SetImage(CreateIImageFromAssemblyResource(assembly, resourceName));
				return ai;
			}
			catch
			{
				// Any failure, including a missing resource stream, returns null instead of
				// throwing, so callers must check the result.
				return null;
			}
		}

		private void SetImage(IImage image)
		{
			this._image = image;
			ImageInfo ii;
			this._image.GetImageInfo(out ii);
			this._size = new Size((int)ii.Width, (int)ii.Height);
		}

		private static IImagingFactory CreateIImagingFactory()
		{
			return new ImagingFactory();
		}

		private static IImage CreateIImageFromFile(string path)
		{
			IImagingFactory factory = CreateIImagingFactory();
			IImage img;
			factory.CreateImageFromFile(path, out img);
			return img;
		}

		private static IImage CreateIImageFromAssemblyResource(Assembly assembly, string resourceName)
		{
			IImagingFactory factory = CreateIImagingFactory();
			IImage img;
			MemoryStream resStream = new MemoryStream();
			assembly.GetManifestResourceStream(resourceName).CopyTo(resStream);
			// The length comes from the stream, not the buffer, because GetBuffer can return an
			// array longer than the bytes written.
			factory.CreateImageFromBuffer(resStream.GetBuffer(), (uint)resStream.Length, BufferDisposalFlag.BufferDisposalFlagNone, out img);
			return img;
		}

		public void Draw(Graphics surface, Rectangle destination)
		{
			IntPtr hdc;
			hdc = surface.GetHdc();
			_image.Draw(hdc, ref destination, IntPtr.Zero);
			surface.ReleaseHdc(hdc);
		}

		public void Draw(Graphics surface, Point location)
		{
			Draw(surface, new Rectangle(location.X, location.Y, location.X+this.Size.Width, location.Y+this.Size.Height));
		}

		public Size Size
		{
			get
			{
				return this._size;
			}
		}

	}
}
