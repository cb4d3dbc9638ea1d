using System.Xml.Serialization;

namespace IXTADOR.Core
{
	/// <summary>
	/// сущность, которую можно сохранить в файл и загрузить из него
	/// </summary>
	public interface IXmlStorable : IXmlSerializable
	{
		/// <summary>
		/// путь к файлу хранения
		/// </summary>
		string StoreFileName {get;}

		/// <summary>
		/// сохранять ли в зашифрованном виде
		/// </summary>
		bool Crypted {get;}
	}
}
