// Stand-in for OpenNETCF.Windows.Forms.SystemInformationEx (OpenNETCF Smart Device Framework):
// the system metrics the Compact Framework's SystemInformation lacks.
using System.Windows.Forms;

namespace OpenNETCF.Windows.Forms
{
	public static class SystemInformationEx
	{
		public static int VerticalScrollBarWidth
		{
			get { return SystemInformation.VerticalScrollBarWidth; }
		}
	}
}
