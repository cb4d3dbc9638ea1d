namespace IXTADOR.Core
{
	/// <summary>
	/// delegate для извещения о ходе выполнения
	/// </summary>
	/// <param name="owner">объект, кот. посылает сообщение</param>
	/// <param name="message">текст уведомления</param>
	/// <param name="value">значение хода выполнения</param>
	public delegate void ProgressHandler(object owner, string message, int value);
}
