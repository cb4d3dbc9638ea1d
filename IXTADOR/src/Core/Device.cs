/*
 * Wraps Windows CE native calls from coredll for platform detection, input-mode switching,
 * launching files through the shell and reading the hardware device ID. The static constructor
 * classifies the platform once, and Platform returns that stored value. SetInputMode and Execute
 * each make a short fixed sequence of native calls; Execute logs managed exceptions instead of
 * throwing them. IMEI builds its string through GetDeviceID on first access and caches it, while
 * isVGA, IsPhone and IsSMSSender are checked anew on each access.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IXTADOR.Core;
using System.IO;
using System.ComponentModel;

namespace IXTADOR.Core
{

    public class Device
    {
          #region Common API;

        public enum PlatformType
        {
            PocketPC = 0,
            WindowsCE = 1,
            Smartphone = 2,
            Win32NT = 3,
            Win32S = 4,
            Win32Windows = 5,
            Unknown = 6,
        }

        /// <summary>
        /// The numeric value of each member is sent unchanged as the lParam of EM_SETINPUTMODE by
        /// SetInputMode.
        /// </summary>
        public enum InputMode
        {
            Spell = 0x0000,
            T9 = 0x0001,
            Numbers = 0x0002,
            Text = 0x0003,
        }

        const int GW_CHILD = 5;
        const uint EM_SETINPUTMODE = 0xde;

       /// <summary>
       /// Action code that makes SystemParametersInfo fill CheckWinCEPlatform's text buffer with
       /// the platform name.
       /// </summary>
       static uint SPI_GETPLATFORMTYPE = 0x101;

        /// <summary>
        /// Written only by the static constructor and read by Platform.
        /// </summary>
        static PlatformType m_Platform;

        [DllImport("coredll.dll")]
        static extern bool SystemParametersInfo(uint uiAction, uint uiParam, System.Text.StringBuilder pvParam, uint fWinIni);

        [DllImport("coredll.dll")]
        static extern IntPtr GetCapture();
        [DllImport("coredll.dll")]
        static extern IntPtr GetWindow(IntPtr hWnd, int uCmd);
        [DllImport("coredll.dll")]
        static extern uint SendMessage(IntPtr hWnd, uint msg,
                uint wParam, uint lParam);


        /// <summary>
        /// Runs once before Device is first used; any PlatformID not listed leaves p as Unknown,
        /// and only WinCE needs a further native query.
        /// </summary>
        static Device()
        {
            PlatformType p = PlatformType.Unknown;
            switch (System.Environment.OSVersion.Platform)
            {
                case PlatformID.Win32NT:
                    p = PlatformType.Win32NT;
                    break;

                case PlatformID.Win32S:
                    p = PlatformType.Win32S;
                    break;

                case PlatformID.Win32Windows:
                    p = PlatformType.Win32Windows;
                    break;

                case PlatformID.WinCE:
                    p = CheckWinCEPlatform();
                    break;
            }

            m_Platform = p;
        }

        public static PlatformType Platform
        {
            get
            {
                return m_Platform;
            }
        }

        /// <summary>
        /// Starts from WindowsCE and changes only on an exact, case-sensitive match of the returned
        /// text, so any other text, including a different casing, yields WindowsCE; the boolean
        /// result of SystemParametersInfo is not checked.
        /// </summary>
        private static PlatformType CheckWinCEPlatform()
        {
            PlatformType p = PlatformType.WindowsCE;
            // The 200-character capacity matches the uiParam passed with it.
            System.Text.StringBuilder pBuffer = new System.Text.StringBuilder(200);
            SystemParametersInfo(SPI_GETPLATFORMTYPE, 200, pBuffer, 0);
            string s = pBuffer.ToString();
            switch (s)
            {
                case "PocketPC":
                    p = PlatformType.PocketPC;
                    break;

                case "SmartPhone":
                    p = PlatformType.Smartphone;
                    break;
            }

            return p;
        }

        public static void SetInputMode(Control ctrl, InputMode mode)
        {
            // Capture must be set before GetCapture, which returns the window holding the capture,
            // here this control's native window; capture is released right after.
            ctrl.Capture = true;
            IntPtr hwnd = GetCapture();
            ctrl.Capture = false;
            // The message goes to the first child window of the captured handle rather than to
            // that handle itself.
            IntPtr editorHwnd = GetWindow(hwnd, GW_CHILD);
            SendMessage(editorHwnd, EM_SETINPUTMODE, 0, (uint)mode);
        }

        #region Shell for file execute;

        /// <summary>
        /// Sequential field layout of the native structure; on a 32-bit device each of the 15
        /// fields takes 4 bytes, which gives the 60 that Execute writes to cbSize.
        /// </summary>
        private struct SHELLEXECUTEEX
        {
            public uint cbSize;                // DWORD
            public uint fMask;                 // ULONG
            public IntPtr hwnd;                // HWND
            public IntPtr lpVerb;              // LPCTSTR
            public IntPtr lpFile;              // LPCTSTR
            public IntPtr lpParameters;        // LPCTSTR
            public IntPtr lpDirectory;         // LPCTSTR
            public int nShow;                  // int
            public IntPtr hInstApp;            // HINSTANCE
            public IntPtr lpIDList;            // LPVOID
            public IntPtr lpClass;             // LPCTSTR
            public IntPtr hkeyClass;           // HKEY
            public uint dwHotKey;              // DWORD
            public IntPtr hIcon;               // HANDLE
            public IntPtr hProcess;            // HANDLE
        }

        [DllImport("coredll")]
        private static extern int ShellExecuteEx(ref SHELLEXECUTEEX ex);


        [DllImport("coredll")]
        private static extern IntPtr LocalAlloc(int flags, int size);

        [DllImport("coredll")]
        private static extern void LocalFree(IntPtr ptr);

        /// <summary>
        /// Passes the file name to the shell with no verb and zeroed options; lpFile must point to
        /// native UTF-16 text, so the name is copied into LocalAlloc memory. The ShellExecuteEx
        /// return value is not checked, and only managed exceptions reach the log.
        /// </summary>
        public static void Execute(string filename)
        {
            try
            {
                // UTF-16 takes two bytes per character, plus two bytes past the copied text:
                // "a.txt" gives 5 * 2 + 2 = 12 bytes, of which 10 are copied.
                int number_of_bytes = filename.Length * 2 + 2;

                IntPtr wide_string = LocalAlloc(64, number_of_bytes);

                System.Runtime.InteropServices.Marshal.Copy(System.Text.Encoding.Unicode.GetBytes(filename), 0,
                    wide_string, number_of_bytes - 2);

                SHELLEXECUTEEX info = new SHELLEXECUTEEX();

                info.cbSize = 60;
                info.dwHotKey = 0;
                info.fMask = 0;
                info.hIcon = IntPtr.Zero;
                info.hInstApp = IntPtr.Zero;
                info.hProcess = IntPtr.Zero;
                info.lpClass = IntPtr.Zero;
                info.lpDirectory = IntPtr.Zero;
                info.lpIDList = IntPtr.Zero;
                info.lpParameters = IntPtr.Zero;
                info.lpVerb = IntPtr.Zero;
                info.nShow = 0;
                info.lpFile = wide_string;

                ShellExecuteEx(ref info);

                // Freed only after ShellExecuteEx returns, because lpFile points into this block.
                LocalFree(wide_string);
            }
            catch (Exception ex)
            {
                Global.Log(null, ex, "Ошибка запуска файла :" + filename);
            }
        }
        #endregion;
        #endregion;

        #region Device info;

        private const int ERROR_NOT_SUPPORTED = 50;
        private const int ERROR_INSUFFICIENT_BUFFER = 122; //0x7A

        static int METHOD_BUFFERED = 0;
        static int FILE_ANY_ACCESS = 0;
        static int FILE_DEVICE_HAL = 0x0101;
        /// <summary>
        /// Built as the Windows CE CTL_CODE macro does: (0x0101 &lt;&lt; 16) | (0 &lt;&lt; 14) |
        /// (21 &lt;&lt; 2) | 0 = 0x01010054.
        /// </summary>
        static int IOCTL_HAL_GET_DEVICEID = (((FILE_DEVICE_HAL) << 16) | ((FILE_ANY_ACCESS) << 14) | ((21) << 2) | (METHOD_BUFFERED));

        /// <summary>
        /// Cache behind IMEI: null means not read yet, and an empty string records a failed read.
        /// </summary>
        static string deviceId = null;

        [StructLayout(LayoutKind.Sequential)]
        private class DEVICE_ID
        {
            public uint dwSize;
            public uint dwPresetIDOffset;
            public uint dwPresetIDBytes;
            public uint dwPlatformIDOffset;
            public uint dwPlatformIDBytes;
        }

        [DllImport("coredll.dll", SetLastError = true)]
        private extern static bool KernelIoControl(
            int dwIoControlCode,
            IntPtr lpInBuf,
            int nInBufSize,
            byte[] lpOutBuf,
            int nOutBufSize,
            ref int lpBytesReturned);

        /// <summary>
        /// Asks the HAL driver for its device ID structure, growing the buffer when told to, then
        /// renders the preset ID and platform ID parts as hex text.
        /// </summary>
        private static string GetDeviceID()
        {
            // 20 bytes hold the five 32-bit header fields (size, preset offset and length,
            // platform offset and length); the first field tells the driver the buffer size.
            byte[] outBuffer = new byte[20];
            int outsize;
            bool getID = false;
            int outlen = outBuffer.Length;
            BitConverter.GetBytes(outlen).CopyTo(outBuffer, 0);
            outsize = 0;

            // Repeats the call with the size the driver asked for until it succeeds; an
            // unsupported request or any other error ends the loop by throwing.
            while (!getID)
            {
                if (KernelIoControl(
                    IOCTL_HAL_GET_DEVICEID,
                    IntPtr.Zero, 0,
                    outBuffer, outlen,
                    ref outsize))
                {
                    getID = true;
                }
                else
                {
                    int err = Marshal.GetLastWin32Error();
                    switch (err)
                    {
                        case ERROR_NOT_SUPPORTED:
                            throw new NotSupportedException("IOCTL_HAL_GET_DEVICEID is not supported on this device", new Win32Exception(err));
                        case ERROR_INSUFFICIENT_BUFFER:
                            // we need a bigger buffer -- the first four bytes are
                            // set to the size we need
                            outlen = BitConverter.ToInt32(outBuffer, 0);
                            outBuffer = new byte[outlen];
                            BitConverter.GetBytes(outlen).CopyTo(outBuffer, 0);
                            break;
                        default:
                            throw new Win32Exception(err, "Unexpected error");
                    }
                }
            }

            // Offsets count from the start of outBuffer, so the ID bytes are read directly at
            // those positions.
            int dwPresetIDOffset = BitConverter.ToInt32(outBuffer, 4);
            int dwPresetIDBytes = BitConverter.ToInt32(outBuffer, 8);
            int dwPlatformIDOffset = BitConverter.ToInt32(outBuffer, 12);
            int dwPlatformIDBytes = BitConverter.ToInt32(outBuffer, 16);

            // Build Preset ID
            System.Text.StringBuilder presetIDBuilder = new System.Text.StringBuilder();
            // Each byte becomes two upper-case hex digits and the parts are joined by a dash:
            // preset bytes 0A FF and platform byte 01 give "0AFF-01".
            for (int i = dwPresetIDOffset; i < dwPresetIDOffset + dwPresetIDBytes; i++)
            {
                presetIDBuilder.Append(string.Format("{0:X2}", outBuffer[i]));
            }
            presetIDBuilder.Append("-");

            for (int i = dwPlatformIDOffset; i < dwPlatformIDOffset + dwPlatformIDBytes; i++)
            {
                presetIDBuilder.Append(string.Format("{0:X2}", outBuffer[i]));
            }

            return presetIDBuilder.ToString();
        }


        /// <summary>
        /// The first access computes the ID and later accesses return the cached string; an
        /// exception caches the empty string, which is then returned without retrying.
        /// </summary>
        public static string IMEI
        {
            get
            {
                if (deviceId == null)
                {
                    try
                    {
                        deviceId = GetDeviceID();
                    }
                    catch (Exception ex) { deviceId = string.Empty; }
                }
                return deviceId;
            }
        }

        /// <summary>
        /// True only for a primary screen 480 wide and 640 tall; a screen reported as 640 wide by
        /// 480 tall gives false.
        /// </summary>
        public static bool isVGA
        {
            get
            {
                System.Drawing.Rectangle r = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
                return (r.Height == 640 && System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width == 480);
            }
        }

        /// <summary>
        /// Decided only by whether \Windows\Phone.dll exists; no native call is made.
        /// </summary>
        public static bool IsPhone
        {
            get
            {
                return File.Exists(@"\Windows\Phone.dll");
            }
        }

        /// <summary>
        /// Needs both sms.dll and the phone check, and queries the file system again on each
        /// access.
        /// </summary>
        public static bool IsSMSSender
        {
            get
            {
                return File.Exists(@"\Windows\sms.dll") && Device.IsPhone;
            }
        }

        #endregion;
    }
}
