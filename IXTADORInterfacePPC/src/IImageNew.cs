/*
 * Managed declarations for imaging COM interfaces and the enums and structures they exchange with
 * native code. A factory builds an IImage from a file name or a byte buffer. IImage reports its
 * size and info and draws onto a device context handle. IBitmapImage exposes pixels through a
 * LockBits/UnlockBits pair. The structs cross the interop boundary, so their field order and
 * widths define the native layout and must not be reordered.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace IXTADOR.Interface.PPC
{
    #region Enums
    public enum Alignment { Top = 0, Bottom = 1, Right = 2, Left = 4 }

    /// <summary>
    /// Declared as byte so a value can be cast straight into the matching byte field of
    /// BlendFunction; the same holds for BlendFlags, BlendOperation and SourceConstantAlpha.
    /// </summary>
    public enum AlphaFormat : byte
    {
        AC_SRC_ALPHA = 0x01
    }

    /// <summary>
    /// Passed to CreateImageFromBuffer to tell the factory how the buffer is released, if at all.
    /// </summary>
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone,
        BufferDisposalFlagGlobalFree,
        BufferDisposalFlagCoTaskMemFree,
        BufferDisposalFlagUnmapView
    }

    public enum BlendFlags : byte
    {
        Zero = 0
    }

    public enum BlendOperation : byte
    {
        AC_SRC_OVER = 0x00
    }

    public enum InterpolationHint
    {
        InterpolationHintDefault,
        InterpolationHintNearestNeighbor,
        InterpolationHintBilinear,
        InterpolationHintAveraging,
        InterpolationHintBicubic
    }

    public enum PixelFormatID
    {
        PixelFormatIndexed = 0x10000,   // Indexes into a palette
        PixelFormatGDI = 0x20000,   // Is a GDI-supported format
        PixelFormatAlpha = 0x40000,   // Has an alpha component
        PixelFormatPAlpha = 0x80000,   // Pre-multiplied alpha
        PixelFormatExtended = 0x100000,  // Extended color 16 bits/channel
        PixelFormatCanonical = 0x200000,

        /// <summary>
        /// Undefined and DontCare share zero, so they compare equal and either name may appear when
        /// a zero value is printed.
        /// </summary>
        PixelFormatUndefined = 0,
        PixelFormatDontCare = 0,

        PixelFormat1bppIndexed = 0x30101, // 1 
        PixelFormat4bppIndexed = 0x30402, // 2
        PixelFormat8bppIndexed = 0x30803, // 3 
        PixelFormat16bppRGB555 = 0x21005, // 5 
        PixelFormat16bppRGB565 = 0x21006, // 6 
        PixelFormat16bppARGB1555 = 0x61007, // 7 
        PixelFormat24bppRGB = 0x21808, // 8 
        PixelFormat32bppRGB = 0x22009, // 9 
        PixelFormat32bppARGB = 0x26200A, // 10
        PixelFormat32bppPARGB = 0xE200B, // 11
        PixelFormat48bppRGB = 0x10300C, // 12
        PixelFormat64bppARGB = 0x34400D, // 13
        PixelFormat64bppPARGB = 0x1C400E, // 14

        PixelFormatMax = 15
    }

    public enum SourceConstantAlpha : byte
    {
        Transparent = 0x00,
        Opaque = 0xFF
    }
    #endregion Enums

    #region IBitmapImage Interface
    /// <summary>
    /// The interface is ComImport and IUnknown-based, so calls are dispatched by slot position. The
    /// methods must stay in this order, and none may be inserted or removed.
    /// </summary>
    [ComImport,
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true),
    Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
    public interface IBitmapImage
    {
        uint GetSize(out Size size);

        uint GetPixelFormatID(out PixelFormatID pixelFormat);

        /// <summary>
        /// The BitmapData filled here is passed back by reference to UnlockBits, and each
        /// successful LockBits needs that matching call.
        /// </summary>
        uint LockBits(
            ref Rectangle rect,
            uint flags,
            PixelFormatID pixelFormat,
            out BitmapData lockedBitmapData);

        uint UnlockBits(ref BitmapData lockedBitmapData);

        uint GetPalette();

        uint SetPalette();
    }
    #endregion IBitmapImage Interface

    #region BitmapData struct
    /// <summary>
    /// Stride is the byte distance between rows starting at Scan0 and is signed, since rows may run
    /// bottom-up.
    /// </summary>
    public struct BitmapData
    {
        public uint Width;// INT
        public uint Height;// INT
        public int Stride;// INT
        public PixelFormatID PixelFormat;// PixelFormatID
        public IntPtr Scan0;// VOID*
        public IntPtr Reserved;// UINT_PTR
    }
    #endregion BitmapData struct

    #region BlendFunction struct
    /// <summary>
    /// The bytes follow the blend-function order: operation, flags, constant alpha, alpha format.
    /// For example, SourceConstantAlpha set to Opaque (0xFF) applies the source at full strength,
    /// and AlphaFormat AC_SRC_ALPHA makes per-pixel alpha count.
    /// </summary>
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
    #endregion BlendFunction struct

    #region IImage Interface
    [ComImport,
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    ComVisible(true),
    Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
    public interface IImage
    {
        uint GetPhysicalDimension(out Size size);
        uint GetImageInfo(out ImageInfo info);
        uint SetImageFlags(uint flags);
        uint Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr NULL);
        uint PushIntoSink();
        uint GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage);
    }
    #endregion  IImage Interface

    #region IImagingFactory Interface
    /// <summary>
    /// The two methods of the imaging factory that AlphaImage calls; the factory is the stand-in
    /// ImagingFactory. Each uint result is an HRESULT, 0 on success.
    /// </summary>
    public interface IImagingFactory
    {
        uint CreateImageFromFile(string filename, out IImage image);
        uint CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image);
    }
    #endregion IImagingFactory Interface

    #region ImageInfo struct
    /// <summary>
    /// Xdpi and Ydpi are doubles, so the uint fields before them fix where they fall in the native
    /// layout; keep field order and types intact.
    /// </summary>
    public struct ImageInfo
    {
        public uint GuidPart1;// GUID
        public uint GuidPart2;// GUID
        public uint GuidPart3;// GUID
        public uint GuidPart4;// GUID
        public PixelFormatID pixelFormat;// PixelFormatID
        public uint Width;// INT
        public uint Height;// INT
        public uint TileWidth;// INT
        public uint TileHeight;// INT
        public double Xdpi;
        public double Ydpi;
        public uint Flags;// DWORD
    };
    #endregion ImageInfo struct
}
