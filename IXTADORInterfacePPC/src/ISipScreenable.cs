using IXTADOR.Core;
using IXTADOR.Basics;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Интерфейс, описывающий поведение экрана,
    /// отображающего программную клавиатуру.
    /// </summary>
    public interface ISipScreenable : IScreenable
    {
        /// <summary>
        /// Свойство, указывающее на то, отображается ли
        /// компонент с программной клавиатурой на экране.
        /// </summary>
        bool HandleSip { get; }
    }

}
