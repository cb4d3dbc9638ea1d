using IXTADOR.Core;
using IXTADOR.Basics;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Интерфейс, описывающий поведение отображаемого экрана.
    /// </summary>
    public interface IScreenable
    {
        /// <summary>
        /// Свойство, хранящее меню текущего экрана.
        /// </summary>
        MainMenu Menu { get; }

        /// <summary>
        /// Свойство, хранящее отображаемый компонент
        /// </summary>
        Control Control { get; }
    }
}
