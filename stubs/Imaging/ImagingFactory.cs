// Stand-in for the Windows CE imaging factory (the OS COM class ImagingFactory and its IImage):
// PNG and GIF are decoded with System.Drawing and drawn with their alpha into the Graphics of
// the hdc given. Compiled into the screens, where IImagingFactory and IImage are declared.
using System;
using System.Drawing;
using System.IO;

namespace IXTADOR.Interface.PPC
{
	public class ImagingFactory : IImagingFactory
	{
		public uint CreateImageFromFile(string filename, out IImage image)
		{
			image = new DecodedImage(new Bitmap(filename));
			return 0;
		}

		public uint CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image)
		{
			image = new DecodedImage(new Bitmap(new MemoryStream(buffer, 0, (int)size)));
			return 0;
		}

		private class DecodedImage : IImage
		{
			private const uint E_NOTIMPL = 0x80004001;
			private readonly Bitmap bitmap;

			public DecodedImage(Bitmap bitmap)
			{
				this.bitmap = bitmap;
			}

			public uint GetPhysicalDimension(out Size size)
			{
				size = Size.Empty;
				return E_NOTIMPL;
			}

			public uint GetImageInfo(out ImageInfo info)
			{
				info = new ImageInfo();
				info.Width = (uint)bitmap.Width;
				info.Height = (uint)bitmap.Height;
				return 0;
			}

			public uint SetImageFlags(uint flags)
			{
				return E_NOTIMPL;
			}

			/// <summary>dstRect is a native RECT: left, top, right, bottom.</summary>
			public uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr NULL)
			{
				using (Graphics g = Graphics.FromHdc(hdc))
					g.DrawImage(bitmap, Rectangle.FromLTRB(dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height));
				return 0;
			}

			public uint PushIntoSink()
			{
				return E_NOTIMPL;
			}

			public uint GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage)
			{
				thumbImage = null;
				return E_NOTIMPL;
			}
		}
	}
}
