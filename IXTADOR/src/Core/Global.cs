/*
 * Holds process-wide static state: number and date formats, application paths and version strings,
 * a text log writer, and the shared provider tree, user and favorites that SaveSettings and
 * LoadSettings pass to Storage. Each lazy getter creates its object on first read and returns that
 * same instance on later reads. The detailed Log overload builds a multi-line report and hands it
 * to the string overload, which appends it to log.txt in the application folder.
 */
using System;
using System.Text;
using System.IO;
using System.Reflection;
using System.Net;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Forms;
using System.Globalization;
using IXTADOR.Basics;
using IXTADOR.Net;

namespace IXTADOR.Core
{
	/// <summary>
	/// Contains information about application
	/// </summary>
	public sealed class Global
	{
		public static PluginManager Plugins = new PluginManager();
		private static NumberFormatInfo numberFormatInfo = null;

		public static NumberFormatInfo NumberFormat
		{
			get
			{
				if( numberFormatInfo == null)
				{
					// Two decimal digits, "." as the separator and no grouping, so 1234.5
					// formatted with "N" through this provider gives "1234.50" whatever the device
					// culture is.
					numberFormatInfo = new NumberFormatInfo();
					numberFormatInfo.NumberDecimalDigits = 2;
					numberFormatInfo.NumberDecimalSeparator = ".";
					numberFormatInfo.NumberGroupSeparator = "";
					numberFormatInfo.NumberGroupSizes = new int[] {0};
				}
				return numberFormatInfo;
			}
		}

		private static DateTimeFormatInfo dateTimeFormatInfo = null;
		public static DateTimeFormatInfo DateTimeFormat
		{
			get
			{
				if(dateTimeFormatInfo == null)
				{
					// The day has no leading zero, the month has two digits and hours use the
					// 24-hour clock. The "g" pattern joins ShortDatePattern and ShortTimePattern,
					// which PaymentBase uses for txn-date in both ReadXml and WriteXml. The "D"
					// pattern uses LongDatePattern, which Log uses for its report header.
					dateTimeFormatInfo = new DateTimeFormatInfo();
					dateTimeFormatInfo.DateSeparator = ".";
					dateTimeFormatInfo.TimeSeparator = ":";
					dateTimeFormatInfo.ShortDatePattern = "d.MM.yyyy";
					dateTimeFormatInfo.ShortTimePattern = "HH:mm:ss";
					dateTimeFormatInfo.LongDatePattern = "d.MM.yyyy HH:mm:ss";
					dateTimeFormatInfo.FirstDayOfWeek = DayOfWeek.Monday;
				}
				return dateTimeFormatInfo;
			} 
		}

		public const string MSG_NA = "Нет данных";
		public const string MSG_NAS = "Н/Д";
		public const string MSG_LK = "Личный кабинет";
		public const string MSG_QIWI = "QIWI";
		public const string MSK_APP_NAME = "QIWI в мобильном";
		public const string PHONE_SERVICE = "9000000000";

		private static DateTimeFormatInfo dateTimeFormatTimeStamp = null;
		public static DateTimeFormatInfo DateTimeFormatTimeStamp
		{
			get
			{
				if(dateTimeFormatTimeStamp == null)
				{
					// Year-month-day order with "-" separators. "F" in the time pattern adds
					// tenths of a second and drops that digit when it is zero.
					dateTimeFormatTimeStamp = new DateTimeFormatInfo();
					dateTimeFormatTimeStamp.DateSeparator = "-";
					dateTimeFormatTimeStamp.TimeSeparator = ":";
					dateTimeFormatTimeStamp.ShortDatePattern = "yyyy-MM-dd";
					dateTimeFormatTimeStamp.ShortTimePattern = "HH:mm:ss.F";
					dateTimeFormatTimeStamp.FirstDayOfWeek = DayOfWeek.Monday;
				}
				return dateTimeFormatTimeStamp;
			} 
		}
		
		///<summary>Application path</summary>
		public static string AppPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);

		///<summary>Application settings path</summary>
		private static string appSettingsPath = null;

		///<summary>Application settings path</summary>
		public static string AppSettingsPath

		{
			get
			{
				// The Settings folder is created on the first read if it is missing, so callers
				// can write into it without checking first.
				if(appSettingsPath == null)
				{
					appSettingsPath = AppPath + "\\Settings";
					if(!Directory.Exists(appSettingsPath))
					{
						Directory.CreateDirectory(appSettingsPath);
					}
				}
				return appSettingsPath;
			}
		}
		
		///<summary>Application plugins path</summary>
		private static string appPluginsPath = null;
		
		///<summary>Application plugins path</summary>
		public static string AppPluginsPath
		{
			get
			{
				if(appPluginsPath == null)
				{
					// This only builds the path. Unlike AppSettingsPath, the folder is not created
					// here.
					appPluginsPath = AppPath + "\\Plugins";
				}
				return appPluginsPath;
			}
		}

		///<summary>Version of the application</summary>
		public static Version Version = Assembly.GetExecutingAssembly().GetName().Version;
		
		///<summary>Version fo the core</summary>
		public static string CoreVersion = Version.ToString(2);
		
		///<summary>Prefix to <c>CoreVersion</c></summary>
		public static string VersionPrefix = "WM";
		
		///<summary><c>VersionPrefix CoreVresion</c></summary>
		public static string FullVersion = VersionPrefix +" "+ CoreVersion;
		
		///<summary>Shared xml schema</summary>
		public static XmlSchema DefaultXmlSchema = new XmlSchema();

		/// <summary>
		/// Writes note to log file using default settings
		/// </summary>
		/// <param name="caller">Object that has called the method</param>
		/// <param name="ex">Exception to write</param>
		/// <param name="msg">Some comment</param>
		public static void Log(object caller, Exception ex, string msg)
		{
			// The whole report is built inside a try block with an empty catch, so a failure while
			// logging never reaches the caller.
			try
			{
				StringBuilder sb = new StringBuilder("BUG REPORT");
				sb.Append("\r\n");
				sb.Append(DateTime.Now.ToString("D", DateTimeFormat));
				sb.Append("\r\n");
				if(caller != null)
				{
					Type t = caller.GetType();
					sb.Append("Caller type: ");
					sb.Append(t.FullName.ToString());
					sb.Append("\r\n");
				}
				if(ex != null)
				{
					Type t = ex.GetType();
					sb.Append("Exception type: ");
					sb.Append(t.FullName.ToString());
					sb.Append("\r\n");
					// This is an exact type match, so exceptions of types derived from
					// WebException do not get the Status line.
					if(t == typeof(WebException))
					{
						sb.Append("Status: " + ((WebException) ex).Status.ToString());
						sb.Append("\r\n");
					}
					sb.Append("Exception Message: ");
					sb.Append(ex.Message);
					sb.Append("\r\n");
					if(ex.InnerException != null && ex.InnerException.Message != null)
					{
						sb.Append("Inner Exception Message: " + ex.InnerException.Message);
						sb.Append("\r\n");
					}
				}
				else
				{
					sb.Append("Exception is null\r\n");
				}
				if(msg != null)
				{
					sb.Append("Comment: " + msg);
				}
				Log(sb.ToString());
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Writes note to log file using default settings
		/// </summary>
		/// <param name="note">message</param>
		public static void Log(string note)
		{
			string text = note + "\r\n";
			FileStream fstream = null;
			try
			{
				// FileMode.Append creates log.txt if it is absent and positions at its end. The
				// file is opened and closed on every call.
				fstream = new FileStream(AppPath+"\\log.txt", FileMode.Append, FileAccess.Write);
				// The UTF-16 text is converted to code page 1251 bytes, so Cyrillic messages are
				// stored one byte per character.
				byte[] buf = Encoding.Convert(Encoding.Unicode, Encoding.GetEncoding(1251), Encoding.Unicode.GetBytes(text));
				fstream.Write(buf, 0, buf.Length);
			}
			catch
			{
			}
			finally
			{
				// The stream is closed even when the write failed, and any error from Close is
				// swallowed.
				if (fstream != null) try { fstream.Close(); } catch {}
			}
		}
		
		#region Global Settings
		
		private static ProviderTree globalTree = null;
		private static User globalUser = null;
		private static FavoriteList favorites = null;

		public static ProviderTree Providers
		{
			get 
			{
				// The setter can replace the whole tree. Payment code resolves provider ids
				// through this property's indexer.
				if(globalTree == null) 
				{
					globalTree = new ProviderTree();
				}
				return globalTree;
			}
			set {Global.globalTree = value;}
		}
		
		public static User User
		{
			get 
			{
				if(globalUser == null) 
				{
					globalUser = new User();
				}
				return globalUser;
			}
		}
		
		public static FavoriteList Favorites
		{
			get
			{
				if(favorites == null)
				{
					favorites = new FavoriteList();
				}
				return favorites;
			}
			set {favorites = value;}
		}
		
		public static void SaveSettings()
		{
			// The properties are used rather than the fields, so each object exists before Storage
			// sees it. LoadSettings follows the same order: User, Providers, Favorites.
			Storage.Save(User);
			Storage.Save(Providers);
			Storage.Save(Favorites);
		}
		
		public static void LoadSettings()
		{
			Storage.Load(User);
			Storage.Load(Providers);
			Storage.Load(Favorites);
		}
		
		#endregion Global Settings
	}
}
