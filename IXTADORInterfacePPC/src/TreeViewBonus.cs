using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// A TreeView raising the project's own NodeMouseClick when a node is clicked.
	/// </summary>
	public class TreeViewBonus : TreeView
	{
		public new event TreeNodeMouseClickEventHandler NodeMouseClick;

		protected override void OnNodeMouseClick(System.Windows.Forms.TreeNodeMouseClickEventArgs e)
		{
			base.OnNodeMouseClick(e);
			if (NodeMouseClick != null)
				NodeMouseClick(this, new TreeNodeMouseClickEventArgs(e.Node, e.Button, e.Clicks, e.X, e.Y));
		}
	}
}
