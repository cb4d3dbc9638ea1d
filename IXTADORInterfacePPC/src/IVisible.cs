using System.Windows.Forms;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Интерфейс, описываюший поведение объекта,
    /// который должен нарисоваться на экране.
    /// </summary>
    public interface IVisible
    {
        // Метод, вызываюшийся для отрисовки объекта.
        void Draw(PaintEventArgs e);
    }
}
