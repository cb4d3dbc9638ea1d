/*
 * Single-column menu of two image buttons that push a fresh about or help screen onto the
 * ScreenManager stack, plus a back menu item that pops this menu.
 */
using System;
using System.Windows.Forms;


namespace IXTADOR.Interface.PPC{
	public class InfoMenu: ArrangementControl, ISipScreenable{
		private AlphaImageControl btnAbout;

		public InfoMenu(){
			OneColumn = true;

			btnAbout = new AlphaImageControl("about_actv.png", "about_psv.png");
			btnAbout.Click += new EventHandler(OnAbout);
			Controls.Add(btnAbout);

			AlphaImageControl imgHelp = new AlphaImageControl("help_actv.png", "help_psv.png", "Помощь");
			imgHelp.Click += new EventHandler(OnHelp);
			Controls.Add(imgHelp);
		}

		private void OnHelp(object sender, EventArgs e){
			// A new HelpView is made each time, so every click pushes a new stack entry.
			ScreenManager.GoForward(new HelpView());

		}

		private void OnAbout(object sender, EventArgs e){
			ScreenManager.GoForward(new AboutView());
		}

		private void OnBack(object sender, EventArgs e){
			ScreenManager.GoBack();
		}

		#region Menu
		private MainMenu mainMenu;
		public MainMenu Menu{
			get{
				if (mainMenu == null){
					mainMenu = new MainMenu();
                    
					MenuItem item = new MenuItem();
					item.Text = "Назад";
					item.Click += new EventHandler(OnBack);
					mainMenu.MenuItems.Add(item);


				}
				return mainMenu;
			}
		}

		
		#endregion

		public bool HandleSip {
			// False keeps this menu at full height when the input panel shows, because
			// ScreenManager then drops its resize handler.
			get { return false; }
		}
		#region IScreenable Members

		public Control Control{
			get { return this; }
		}

		#endregion
    }
}
