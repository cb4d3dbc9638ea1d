/*
 * Contract for a named component that can be started and stopped.
 */
namespace IXTADOR.Core
{
	public interface IPlugin
	{
		void Start();

		void Stop();

		string Name {get;}
	}

}
