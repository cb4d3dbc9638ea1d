/*
 * Single shared screen with three cascading combo boxes: region, city and bank. Each level is
 * loaded through Global.Providers.GetContactBanks with a level code and a parent Id. Its result
 * callback fills the matching combo and creates the instance on the first successful load.
 * Choosing a region clears the city and bank lists and loads cities, and choosing a city clears
 * the banks and loads banks. Choosing a bank stores it and passes it as sender to the handler set
 * through BankSelectedHandler.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using IXTADOR.Core;
using IXTADOR.Basics;
using IXTADOR.Net;

namespace IXTADOR.Interface.PPC
{
    public sealed class ContactBankSelector : TypicalScreen
    {
        /// <summary>
        /// Created only inside a successful load callback. It stays null if the first region load
        /// does not report OK.
        /// </summary>
        private static ContactBankSelector instance = null;

        private Control contents = new Control();
        private ComboBox boxRegion = new ComboBox();
        private ComboBox boxCity = new ComboBox();
        private ComboBox boxBank = new ComboBox();

        /// <summary>
        /// Only one handler is held; setting BankSelectedHandler replaces the previous one.
        /// </summary>
        private EventHandler bankSelectedHandler = null;
        private ContactBankItem selectedBank = null;

        /// <summary>
        /// Hold the last loaded list and level between FillCombo and SafeFillCombo, because the
        /// Invoke delegate carries no arguments.
        /// </summary>
        private List<ContactBankItem> bankItems = null;
        private string level = null;

        /// <summary>
        /// Adds a label followed by its combo for each level in that order, then wires the
        /// selection handlers.
        /// </summary>
        private ContactBankSelector()
        {
            PutLabel("Регион:");
            contents.Controls.Add(boxRegion);

            PutLabel("Город:");
            contents.Controls.Add(boxCity);

            PutLabel("Банк:");
            contents.Controls.Add(boxBank);

            boxRegion.SelectedValueChanged += new EventHandler(boxRegion_SelectedValueChanged);
            boxCity.SelectedValueChanged += new EventHandler(boxCity_SelectedValueChanged);
            boxBank.SelectedValueChanged += new EventHandler(boxBank_SelectedValueChanged);
        }
        
        public static ContactBankSelector Instance
        {
            get
            {
                // Regions are loaded again when the instance is missing or its region list is
                // empty, so Instance can still return null if that load fails.
                if (instance == null || instance.boxRegion.Items.Count == 0)
                    LoadBankItems("0", "0", new List<ContactBankItem>());

                return instance;
            }
        }

        /// <summary>
        /// level "0", "1" or "2" picks the combo that receives the items, and filter is the parent
        /// item's Id ("0" at the root). success is set inside the callback, so it is true on
        /// return only if the callback ran before GetContactBanks returned.
        /// </summary>
        private static bool LoadBankItems(string level, string filter, List<ContactBankItem> items)
        {
            bool success = false;
            // The callback fills the combo from the same items list handed to the provider, so
            // loaded entries reach the screen only through that list.
            Global.Providers.GetContactBanks(new ProgressDelegate(ScreenManager.ShowModalWaitScreen), delegate(object o, ProtocolResultEventArgs args)
            {
                if (args.ProtocolState == ProtocolState.OK)
                {
                    success = true;
                    // The first OK result creates the screen. At that point the level is "0", so
                    // the regions are filled.
                    if (instance == null)
                        instance = new ContactBankSelector();

                    // The callback may run off the UI thread; FillCombo marshals the update when
                    // needed.
                    instance.FillCombo(items, level);
                }
            }, level, filter, items);
            
            return success;
        }

        private void boxRegion_SelectedValueChanged(object sender, EventArgs e)
        {
            // Lower levels are cleared first, so cities and banks of the previous region never
            // stay beside a new one.
            boxCity.Items.Clear();
            boxBank.Items.Clear();

            // When nothing is selected, nothing is loaded.
            if (boxRegion.SelectedItem == null)
                return;

            // The selected region's Id becomes the filter for the city level.
            LoadBankItems("1", ((ContactBankItem)boxRegion.SelectedItem).Id, new List<ContactBankItem>());
        }

        private void boxCity_SelectedValueChanged(object sender, EventArgs e)
        {
            boxBank.Items.Clear();

            if (boxCity.SelectedItem == null)
                return;

            // The selected city's Id becomes the filter for the bank level.
            LoadBankItems("2", ((ContactBankItem)boxCity.SelectedItem).Id, new List<ContactBankItem>());
        }

        private void boxBank_SelectedValueChanged(object sender, EventArgs e)
        {
            // When no bank is selected, the handler receives null as sender.
            selectedBank = (ContactBankItem)boxBank.SelectedItem;

            if (bankSelectedHandler != null)
                bankSelectedHandler(selectedBank, EventArgs.Empty);
        }

        /// <summary>
        /// Write-only; there is no way to read the handler back.
        /// </summary>
        public EventHandler BankSelectedHandler
        {
            set
            {
                bankSelectedHandler = value;
            }
        }

        private void FillCombo(List<ContactBankItem> bankItems, string level)
        {
            this.bankItems = bankItems;
            this.level = level;

            if (InvokeRequired)
            {
                // The fields were set before this call, so SafeFillCombo on the UI thread reads
                // the current list and level.
                this.Invoke(new EventHandler(SafeFillCombo));
                return;
            }

            SafeFillCombo(this, EventArgs.Empty);
        }

        private void SafeFillCombo(object sender, EventArgs e)
        {
            // An unknown level falls back to the region combo.
            ComboBox box = this.boxRegion;
            switch (level)
            {
                case "0":
                    box = boxRegion;
                    break;
                case "1":
                    box = boxCity;
                    break;
                case "2":
                    box = boxBank;
                    break;
            }

            // The whole contents of the combo are replaced, not appended.
            box.Items.Clear();
            foreach (ContactBankItem cbi in bankItems)
                box.Items.Add(cbi);
        }

        private void PutLabel(string title)
        {
            // Each label is added to contents just before its combo, which keeps titles and boxes
            // interleaved.
            Label label = new Label();

            label.Text = title;
            label.Font = VisualStyle.TitleFont;
            label.ForeColor = VisualStyle.PlainTextForeColor;

            contents.Controls.Add(label);
        }

        #region implementing methods and properties...

        public override string HeaderText
        {
            get
            {
                // The header is fixed, and the setter discards any value.
                return "Выберите банк";
            }

            set
            {
                // ignore
            }
        }

        protected override ArrangementControl Buttons
        {
            get
            {
                // This screen supplies no button grid.
                return null;
            }
        }

        protected override Control Contents
        {
            get 
            {
                return contents; 
            }
        }

        public override TypicalScreen.ContentsResizeMode ResizeMode
        {
            get
            {
                // The setter ignores values, so this mode can't be changed.
                return TypicalScreen.ContentsResizeMode.ResizeAll;
            }
            set
            {
                // ignore
            }
        }

        #endregion
    }
}
