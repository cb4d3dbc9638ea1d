namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Represents the method that will handle the DrawItem event of a extented ListView controls.
    /// </summary>
    public delegate void DrawItemEventHandler(
            object sender,
            DrawItemEventArgs e
    );
}
