// Stand-in for OpenNETCF.Phone.Sms, the phone's SMS, which a desktop does not have.
// Each message "sent" is appended with its address to sms.txt beside the program, so a
// user can see what was sent.
using System;
using System.IO;

namespace OpenNETCF.Phone.Sms
{
	public enum SmsMode
	{
		Receive = 1,
		Send = 2
	}

	public class SmsAddress
	{
		public SmsAddress(string address)
		{
			Address = address;
		}

		public string Address { get; }
	}

	public class Sms
	{
		private readonly SmsMode mode;

		public Sms(SmsMode mode)
		{
			this.mode = mode;
		}

		/// <summary>The file the messages go to: sms.txt beside the program.</summary>
		public static string LogFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sms.txt");

		public int SendMessage(SmsAddress destination, string message)
		{
			if (mode != SmsMode.Send) throw new InvalidOperationException("The SMS was not opened for sending");
			File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + destination.Address + "\t" + message + Environment.NewLine);
			return 0;
		}
	}
}
