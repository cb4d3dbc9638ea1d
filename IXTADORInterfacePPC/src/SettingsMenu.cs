/*
 * Settings screen built as a one-column button grid with two buttons of equal size, authorization
 * and updates, and it serves as its own screen control. The authorization button opens an
 * authorization view for Global.User and shows a wait cursor while doing so; the updates button
 * opens an update view. The Back menu item returns to the previous screen.
 */
using System;
using IXTADOR.Core;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
    /// <summary>
    /// Класс, представляющий экран настроек приложения: авторизация и обновления.
    /// </summary>
    public class SettingsMenu : ArrangementControl, ISipScreenable
    {
        protected AlphaImageControl btnAuth = null;
        protected AlphaImageControl btnUpdates = null;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public SettingsMenu()
        {
            // Set first; with no children yet, the layout triggered here returns at once.
            this.OneColumn = true;

            btnAuth = new AlphaImageControl("auth_actv.png", "auth_psv.png");
            btnAuth.Click += new EventHandler(OnAuthActivate);
            Controls.Add(btnAuth);

            btnUpdates = new AlphaImageControl("updates_actv.png", "updates_psv.png");
            btnUpdates.Click += new EventHandler(OnUpdatesActivate);
            // Both buttons share one size so the single column lines up.
            btnUpdates.Size = btnAuth.Size;
            Controls.Add(btnUpdates);

            // Set after both buttons are added, so the layout pass runs with the real button size.
            // It only runs if that size differs from the default 118 by 45.
            this.PilotSize = btnAuth.Size;
        }

        protected virtual void OnUpdatesActivate(object sender, EventArgs e)
        {
            ScreenManager.GoForward(new UpdateView());
        }

        protected virtual void OnAuthActivate(object sender, EventArgs e)
        {
            try
            {
                // Shows the wait cursor while the authorization view is created and opened.
                Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                Cursor.Show();

                ScreenManager.GoForward(new AuthView(Global.User));
            }
            catch { }
            finally
            {
                Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        protected virtual void OnBack(object sender, EventArgs e)
        {
            ScreenManager.GoBack();
        }
        
        private MainMenu mainMenu = null;
        public MainMenu Menu
        {
            get
            {
                // The menu is built once with a single Back item.
                if (mainMenu == null)
                {
                    mainMenu = new MainMenu();
                    MenuItem backItem = new MenuItem();
                    backItem.Text = "Назад";
                    backItem.Click += new EventHandler(OnBack);
                    mainMenu.MenuItems.Add(backItem);
                }

                return mainMenu;
            }
        }

        #region IScreenable impl.

        public Control Control
        {
            get
            {
                return this;
            }
        }

        public bool HandleSip
        {
            get
            {
                return false;
            }
        }


        #endregion
    }
}
