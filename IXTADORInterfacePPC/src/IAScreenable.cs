using IXTADOR.Core;
using IXTADOR.Basics;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Интерфейс, описывающий поведение типового последовательного прокручиваемого экрана,
    /// отображающего программную клавиатуру.
    /// </summary>
    public interface IAScreenable : ISipScreenable
    {
        // Вызывается при показе экрана
        void OnShow();
    }
}
