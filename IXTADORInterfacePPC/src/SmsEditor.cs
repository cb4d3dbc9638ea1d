/*
 * Screen for typing an SMS text with a live count of remaining characters. Each text change
 * rescans the whole text: if any basic Cyrillic letter is present the limit becomes 74, otherwise
 * 160. The counter label and the text box MaxLength both follow that limit. Pressing Send
 * validates, leaves the screen with ScreenManager.GoBack and then raises Complete; a subscriber
 * then reads the trimmed text through Value.
 */
using System;
using System.Windows.Forms;

using IXTADOR.Interface.PPC;

namespace IXTADOR.Interface.PPC
{
	public class SmsEditor : TypicalScreen, IAScreenable, ISipScreenable
	{
		private const int maxLat = 160;
		private const int maxCyr = 74;

		private ArrangementControl buttons;

		public event EventHandler Complete = null;

		#region CONTROLS
		private ScrollableControl contents = new ScrollableControl();
		private TextBoxClipboard tbEditor = new TextBoxClipboard();
		private Label lSymbLeft = new Label();

		private string ssymbleft = "Осталось символов: ";
		private int maxsymb = maxLat;
		private int tbH = 20;
		private Label lTitle = new Label();
		#endregion

		public SmsEditor()
			: base()
		{
			this.contents.AutoScroll = true;
			this.tbEditor.Multiline = true;
			// Starts at the Latin limit of 160; the text-changed handler lowers or raises it as
			// the content changes.
			this.tbEditor.MaxLength = this.maxsymb;
			this.tbEditor.TextChanged += new EventHandler(OntbEditor_TextChanged);
			// Turns the input panel on each time the editor gains focus; OnShow gives it focus
			// when the screen appears.
			this.tbEditor.GotFocus += delegate(object sender, EventArgs e)
			{
				ScreenManager.InputPanel.Enabled = true;
			};

			this.lSymbLeft.Text = ssymbleft + maxsymb.ToString();

			this.lTitle.Text = "Введите текст SMS сообщения:";
			this.lTitle.Font = VisualStyle.TitleFont;
			this.lTitle.ForeColor = VisualStyle.HeaderForeColor;
			this.lTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			
			this.contents.Controls.Add(lTitle);
			this.contents.Controls.Add(tbEditor);
			this.contents.Controls.Add(lSymbLeft);
		}

		private bool cyrExist = false;

		void OntbEditor_TextChanged(object sender, EventArgs e)
		{
			cyrExist = false;
			int i;
			char ch;
			for (i = 0; i < this.tbEditor.Text.Length; i++)
			{
				ch = this.tbEditor.Text[i];
				// 1040 to 1103 are U+0410 to U+044F, the basic Cyrillic capital and small letters;
				// characters outside that range, such as U+0401 and U+0451, do not switch the
				// limit.
				if ((ch >= 1040) && (ch <= 1103))
					cyrExist = true;
			}

			this.maxsymb = cyrExist ? maxCyr : maxLat;

			// For a 10-character text containing one Cyrillic letter this gives 74 - 10 = 64; a
			// text already longer than the new limit shows a negative count.
			int symbLeft = this.maxsymb - this.tbEditor.Text.Length;
			this.lSymbLeft.Text = ssymbleft + symbLeft.ToString();
			this.tbEditor.MaxLength = this.maxsymb;
		}

		public override string HeaderText
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		protected override void OnResize(EventArgs e)
		{
			// Sizes the editor to the content width less btnSpace on each side, and to three times
			// tbH (60) in height, before the base layout runs.
			this.tbEditor.Width = Contents.ClientRectangle.Width - 2 * btnSpace;
			this.tbEditor.Height = 3 * tbH;
			base.OnResize(e);
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				if (buttons == null)
				{
					buttons = new ArrangementControl();
					AlphaImageControl btnOk = new AlphaImageControl(
						"send_actv.png", "send_psv.png", "Отправить");

					btnOk.Click += new EventHandler(OnOkClick);
					buttons.Controls.Add(btnOk);
				}

				return buttons;
			}
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// Validate may show a Yes/No prompt; answering No keeps the user on this screen with
			// the text intact.
			if (!this.Validate())
				return;

			// The screen is left before Complete is raised, so subscribers run after navigation
			// away from this editor.
			ScreenManager.GoBack();

			if (Complete != null)
				Complete(this, EventArgs.Empty);
		}

		private bool Validate()
		{
			// Whitespace-only text counts as empty, matching Value, which also trims.
			if (this.tbEditor.Text.Trim() == string.Empty)
			{
				DialogResult dlg = ScreenManager.ShowMessageBox(
					"Отправить пустое сообщение?",
					"",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question,
					MessageBoxDefaultButton.Button1
				);
				return dlg == DialogResult.Yes;
			}
			else
			{
				return true;
			}

		}

		public string Value
		{
			get
			{
				// Trimmed, so surrounding spaces do not reach the caller even though they counted
				// toward the limit while typing.
				return tbEditor.Text.Trim();
			}
		}

		#region OVERRIDES

		protected override Control Contents { get { return contents; } }

		public void OnShow()
		{
			this.tbEditor.Focus();
		}

		public bool HandleSip
		{
			get { return true; }
		}

        public override ContentsResizeMode ResizeMode
        {
            get
            {
                return ContentsResizeMode.ResizeLabelsOnly;
            }
            set
            {
            }
        }
  
		#endregion
	}
}
