using System.Windows.Forms;
using IXTADOR.Basics;

namespace IXTADOR.Net
{
	/// <summary>
	/// delegate для события по окончанию сетевой операции
	/// </summary>
    public delegate void NetworkHandler(object sender, NetworkResultEventArgs args);
}
