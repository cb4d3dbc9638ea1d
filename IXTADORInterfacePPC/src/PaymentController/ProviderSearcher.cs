/*
 * Shows a search screen where a provider is picked by typing the start of its name. Each text
 * change rebuilds the list from Global.Providers, and each row keeps its Provider in Tag.
 * Activating a row takes that provider back from Tag, returns to the previous screen and then
 * raises ProviderFound with it. OnShow focuses the text box, and the box's GotFocus handler turns
 * on the input panel so the user can type at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Basics;
using IXTADOR.Core;
using IXTADOR.Interface.PPC.PaymentController;

namespace IXTADOR.Interface.PPC.PaymentController
{
    public class ProviderSearcher : TypicalScreen, IAScreenable, ISipScreenable
    {
        public event ProviderHandler ProviderFound;
        /// <summary>
        /// Panel returned by Contents; the header, text box and list are added to it in that order.
        /// </summary>
        ScrollableControl contents = new ScrollableControl();
        ArrangementControl buttons;
        Label lHeader = new Label();
        BListView list = new BListView();
        public override string HeaderText
        {
            get
            {
                return "Поиск провайдера";
            }
            set
            {

            }
        }
        protected override ArrangementControl Buttons
        {
            get
            {
                return buttons;
            }
        }
        TextBoxClipboard tbInput = new TextBoxClipboard();
        public ProviderSearcher()
        {
            lHeader.Text = "Название провайдера:";

            lHeader.Font = VisualStyle.TitleFont;
            lHeader.TextAlign = ContentAlignment.TopCenter;
            // On VGA the header is 15 pixels taller, and OnResize reads lHeader.Height, so the box
            // and list move down with it.
            lHeader.Height += Device.isVGA ? 15 : 0;

            contents.Controls.Add(lHeader);

            tbInput.TextChanged += new EventHandler(tbInput_TextChanged);
            tbInput.GotFocus += delegate
            {
                ScreenManager.InputPanel.Enabled = true;
            };

            contents.Controls.Add(tbInput);

            list.ItemActivate += new EventHandler(OnActivate);
            list.BackColor = Contents.BackColor;
            contents.Controls.Add(list);
        }

        /// <summary>
        /// Rebuilds the list with the non-directory providers whose names begin with the typed
        /// text, ignoring case. An empty box gives an empty list.
        /// </summary>
        void tbInput_TextChanged(object sender, EventArgs e)
        {
            list.Clear();
            if (tbInput.Text == String.Empty)
            {
                list.RefreshItems();
                return;
            }
            // Both names are lowercased, so typing "ab" matches a provider named "Abc" but not one
            // named "xAb"; entries marked isDir are never listed.
            foreach (Provider provider in Global.Providers)
                if (provider.name.ToLower().StartsWith(tbInput.Text.ToLower()) && !provider.isDir)
                {
                    BListItem item = new BListItem();
                    item.Cells.Add(new Cell(provider.name));
                    list.Add(item);
                    // The provider is stored on the row so that OnActivate can get it back.
                    item.Tag = provider;
                }

            list.RefreshItems();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // The controls stack vertically with the same side margins. For example, with a box
            // bottom of 80 and a contents bottom of 300, the list is 300 - 80 - 5 = 215 pixels
            // high.
            lHeader.Bounds = new Rectangle(offsetLeft, offsetTop, Contents.ClientRectangle.Width - 2 * offsetLeft, lHeader.Height);
            tbInput.Bounds = new Rectangle(offsetLeft, lHeader.Bottom + offsetTop, Contents.ClientRectangle.Width - 2 * offsetLeft, tbInput.Height);
            list.Bounds = new Rectangle(offsetLeft, tbInput.Bottom, Contents.ClientRectangle.Width - 2 * offsetLeft, Contents.ClientRectangle.Bottom - tbInput.Bottom - 5);
        }
        /// <summary>
        /// Holds the provider from the last activated row.
        /// </summary>
        Provider foundProvider;
        void OnActivate(object sender, EventArgs e)
        {
            // An activation with no selected row changes nothing and raises no event.
            if (list.SelectedItem == null)
                return;
            foundProvider = (Provider)list.SelectedItem.Tag;            
            
            // The screen goes back before ProviderFound is raised, so handlers run with the
            // previous screen shown.
            ScreenManager.GoBack();
            if (ProviderFound != null)
                ProviderFound(foundProvider);
        }

        protected override Control Contents
        {
            get
            {
                return contents;
            }
        }

        public override ContentsResizeMode ResizeMode
        {
            get
            {
                // The setter ignores writes, so this screen's contents are never resized through
                // this mode.
                return ContentsResizeMode.None;
            }
            set
            {
            }
        }
        
        #region IAScreenable Members

        public void OnShow()
        {
            // Focusing the box fires its GotFocus handler, which enables ScreenManager.InputPanel.
            tbInput.Focus();
        }

        #endregion

        #region ISipScreenable Members

        public bool HandleSip
        {
            get { return true; }
        }

        #endregion
    }
}
