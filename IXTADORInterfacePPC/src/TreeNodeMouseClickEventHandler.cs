using System.Windows.Forms;


namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Represents the method that will handle the NodeMouseClick event of an extended TreeView control.
    /// </summary>
    public delegate void TreeNodeMouseClickEventHandler(
            object                      sender,
            TreeNodeMouseClickEventArgs e
    );
}
