/*
 * Callback type for protocol results, and the states an exchange can end in.
 */
namespace IXTADOR.Net
{
	public delegate void ProtocolHandler(object sender, ProtocolResultEventArgs args);

	public enum ProtocolState
	{
		OK, 
		Cancel, 
		BadRequest, 
		SendError, 
		ReceiveError, 
		BadReadResponse
	}

}
