using System.Drawing;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Интерфейс, описываюший поведение объекта,
    /// который должен нарисоваться на экране.
    /// </summary>
    public interface IDrawable
    {
        // Метод, вызываюшийся для отрисовки объекта.
        void OnDraw(Graphics g);
    }
}
