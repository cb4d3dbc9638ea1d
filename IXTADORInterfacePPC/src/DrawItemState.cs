namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Specifies the state of an item that is being drawn.
    /// </summary>
    public enum DrawItemState
    {
        /// <summary>
        /// Values are separate bits, so states can be combined: Selected | Focus = 17.
        /// </summary>
        None = 0,
        Selected = 1,
        Disabled = 4,
        Focus = 16
    }    
}
