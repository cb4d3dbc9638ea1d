using System.Windows.Forms;
using IXTADOR.Basics;
using System.Text;

namespace IXTADOR.Net
{
	/// <summary>
	///Commit this intreface for some class that want's to become
	/// protocol
	/// </summary>
	public interface IProtocol
	{
		/// <summary>
		/// создает строку запроса серверу
		/// </summary>
		StringBuilder CreateRequest();

		/// <summary>
		/// обрабатывает ответ сервера
		/// </summary>
		/// <param name="args">результат с ответом сервера</param>
		void HandleResult(ProtocolResultEventArgs args);

		/// <summary>
		///человекочитаемый заголовок платежа
		/// </summary>
		string ActionTextHeader {get;}
	}
}
