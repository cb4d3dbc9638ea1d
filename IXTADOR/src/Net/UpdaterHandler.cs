namespace IXTADOR.Net
{
	/// <summary>
	/// delegate для окончания закачки апгрейда
	/// </summary>
	/// <param name="args">сообщение с результатом</param>
	public delegate void UpdaterHandler(object sender, UpdateResultEventArgs args);
}
