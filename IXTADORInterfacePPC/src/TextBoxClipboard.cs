/*
 * Text box whose context menu offers cut, copy and paste through the system clipboard. The
 * constructor triggers the menu's lazy build through ContextMenuEdit. Each item calls a virtual
 * handler that a subclass may override.
 */
using System;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC {
	/// <summary>
	/// This class redefines context menu for the TextBox by adding clipboard commands
	/// Cut, Copy, Paste.
	/// </summary>
	public class TextBoxClipboard : TextBox {
		private ContextMenu ctxMnuEdit;

		public TextBoxClipboard() {
			this.ContextMenu=this.ContextMenuEdit;
		}
		
		public ContextMenu ContextMenuEdit {
			get {
				// The menu is built once and cached, so repeated reads return the same menu and do
				// not subscribe the handlers again.
				if(ctxMnuEdit==null) {
					ctxMnuEdit=new ContextMenu();
					MenuItem miCut=new MenuItem();
					miCut.Text="Вырезать";
					miCut.Click+=new EventHandler(this.OnCut);
					ctxMnuEdit.MenuItems.Add(miCut);

					MenuItem miCopy=new MenuItem();
					miCopy.Text="Копировать";
					miCopy.Click+=new EventHandler(this.OnCopy);
					ctxMnuEdit.MenuItems.Add(miCopy);
				
					MenuItem miPaste=new MenuItem();
					miPaste.Text="Вставить";
					miPaste.Click+=new EventHandler(this.OnPaste);
					ctxMnuEdit.MenuItems.Add(miPaste);					
				}
				return ctxMnuEdit;
			}
		}

		protected virtual void OnCut(object sender, System.EventArgs e) {
			// Cut with nothing selected does nothing; otherwise the selection is placed on the
			// clipboard and then removed from the text.
			if(this.SelectedText==String.Empty) 
				return;

			Clipboard.SetDataObject(this.SelectedText);
			this.SelectedText = String.Empty;
		}

		protected virtual void OnPaste(object sender, System.EventArgs e) {
			IDataObject dataObject = Clipboard.GetDataObject();
			// Only text data is pasted, and other clipboard formats are ignored; the clip is
			// inserted at SelectionStart by rebuilding the whole Text string.
			if (dataObject.GetDataPresent(DataFormats.Text))
			{
				string clip = (string)dataObject.GetData(DataFormats.Text);
				this.Text=this.Text.Insert(this.SelectionStart, clip);
			}
		}

		protected virtual void OnCopy(object sender, System.EventArgs e) {
			Clipboard.SetDataObject(this.SelectedText);
		}
	}
}
