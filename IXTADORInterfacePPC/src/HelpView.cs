/*
 * Shows a help screen whose only content is a centered label with support contact text, and an OK
 * menu item that returns to the previous screen.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IXTADOR.Interface.PPC{
	public class HelpView: TypicalScreen, ISipScreenable, IScreenable{

		Label support = new Label();
		public HelpView(){
			support.Text = "  По всем вопросам работы сервиса обращайтесь в службу тех. поддержки по телефону\n8(000)000-00-00\nили по электронной почте support@helpdesk.example.";
            support.Font = VisualStyle.PlainTextFont;
			support.ForeColor = VisualStyle.PlainTextForeColor;
			support.TextAlign = ContentAlignment.TopCenter;
		}

		/// <summary>
		/// True makes ScreenManager shrink this screen to the space above the input panel while the
		/// panel is shown.
		/// </summary>
		public bool HandleSip{
			get{ return true; }
		}

		#region Menu
		private MainMenu mainMenu;
		public MainMenu Menu{
			get{
				if (mainMenu == null){
					mainMenu = new MainMenu();

					MenuItem item = new MenuItem();
					item.Text = "OK";
					item.Click += delegate(object sender, EventArgs e){ ScreenManager.GoBack(); };
					mainMenu.MenuItems.Add(item);
				}
				return mainMenu;
			}
		}
		#endregion

		#region HeaderText
		public override String HeaderText{
			get { return "QIWI в мобильном"; }
			set { }
		}
		#endregion

		#region Buttons
		protected override ArrangementControl Buttons{
			// There is no button row, so the menu is the only way to navigate.
			get{ return null; }
		}
		#endregion
		#region Content
		protected override Control Contents{
			get { return support; }
		}
		#endregion
		#region ResizeMode
		public override ContentsResizeMode ResizeMode{
			get { return ContentsResizeMode.ResizeAll; }
			set{ }
		}
		#endregion
	}
}
