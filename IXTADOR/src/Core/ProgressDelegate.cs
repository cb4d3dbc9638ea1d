using System;

namespace IXTADOR.Core
{
	/// <summary>
	/// объект, генерирующий извещения о ходе выполнения
	/// </summary>
	public interface IProgressGenerator : IDisposable
	{
		event EventHandler Complete;

		void ShutDown(object sender);
	}

	/// <summary>
	/// Receives the generator itself, so a handler can subscribe to Complete or call ShutDown.
	/// </summary>
	public delegate void ProgressDelegate(IProgressGenerator generator);
}
