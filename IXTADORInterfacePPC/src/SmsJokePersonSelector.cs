/*
 * Screen where the user picks who an SMS joke appears to come from: their own number (the login),
 * anonymous, or a third option. Each radio change sets SelPerson, whose setter shows the matching
 * fixed price from the joke tree. Pressing forward builds a new SmsJoke at once for the first two
 * options. For the third option it first opens SmsJokesListView and waits for the choice made
 * there. On both paths the chosen SmsJoke gets the selected person and Complete is raised, after
 * which SelectedSmsJoke holds the result.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Bitmap = System.Drawing.Bitmap;

using Core = IXTADOR.Core;
using Global = IXTADOR.Core.Global;
using IXTADOR.Core;
using IXTADOR.Basics.Jokes;

namespace IXTADOR.Interface.PPC
{
	public class SmsJokePersonSelector : TypicalScreen, ISipScreenable
	{

        private const string cost = "Стоимость услуги: ";

		private ArrangementControl buttons;
		
		private JokePerson selPerson;
		private SmsJoke selSmsJoke;

		public event EventHandler Complete = null;

		#region CONTROLS

		private ScrollableControl contents = new ScrollableControl();
		private RadioButton rbMyself = new RadioButton();
		private RadioButton rbAnonymous = new RadioButton();
		private RadioButton rbPerson = new RadioButton();

		private Label lSumm = new Label();

		#endregion


		#region INTERNAL

		#region CONSTRUCTORS
		
		public SmsJokePersonSelector()
			: base()
		{
			this.contents.AutoScroll = true;

			// On VGA devices each radio button is made 15 taller and the price label 25 taller;
			// otherwise only the label grows, by 10.
			int addc = Device.isVGA ? 15 : 0;
			this.rbMyself.Text = "От номера: " + Global.User.Login;
			this.rbMyself.Font = VisualStyle.TitleFont;
			this.rbMyself.ForeColor = VisualStyle.PlainTextForeColor;
			this.rbMyself.Height += addc;

			this.rbAnonymous.Text = "Анонимно";
			this.rbAnonymous.Font = VisualStyle.TitleFont;
			this.rbAnonymous.ForeColor = VisualStyle.PlainTextForeColor;
			this.rbAnonymous.Height += addc;

			this.rbPerson.Text = "От... :)";
			this.rbPerson.Font = VisualStyle.TitleFont;
			this.rbPerson.ForeColor = VisualStyle.PlainTextForeColor;
			this.rbPerson.Height += addc;

            this.lSumm.Text = SmsJokePersonSelector.cost;
			this.lSumm.Font = VisualStyle.PlainTextFont;
			this.lSumm.ForeColor = VisualStyle.PlainTextForeColor;
			this.lSumm.Height += addc + 10;

			// The handlers are attached before rbMyself is checked, so that check already passes
			// through OnCheckedChanged; the explicit SelPerson assignment after the controls are
			// added sets the price label again either way.
			this.rbMyself.CheckedChanged += new EventHandler(OnCheckedChanged);
			this.rbAnonymous.CheckedChanged += new EventHandler(OnCheckedChanged);
			this.rbPerson.CheckedChanged += new EventHandler(OnCheckedChanged);

			this.rbMyself.Checked = true;

			contents.Controls.Add(rbMyself);
			contents.Controls.Add(rbAnonymous);
			contents.Controls.Add(rbPerson);
			contents.Controls.Add(lSumm);

			SelPerson = JokePerson.Myself;
		}

		#endregion

		void OnCheckedChanged(object sender, EventArgs e)
		{
			// CheckedChanged fires both for the button losing the check and for the one gaining
			// it. Reading the current states means either event leaves SelPerson on the checked
			// button, and a repeated assignment only rewrites the same label text.
			if (rbMyself.Checked)
			{
				SelPerson = JokePerson.Myself;
			}
			else if (rbAnonymous.Checked)
			{
				SelPerson = JokePerson.Anonimous;
			}
			else if (rbPerson.Checked)
			{
				SelPerson = JokePerson.Person;
			}
		}

		private JokePerson SelPerson
		{
			get
			{
				return this.selPerson;
			}
			set
			{
				this.selPerson = value;
				// Each option has its own provider id in Jokes.Instance.JokesTree, and that
				// entry's fixedSum is the price shown after the cost prefix.
				switch (this.selPerson) {
					case JokePerson.Anonimous:
						this.lSumm.Text = cost + 
							Jokes.Instance.JokesTree[Jokes.PRV_ID_ANONYMOUS].fixedSum.ToString("full");
						break;
					case JokePerson.Myself:
						this.lSumm.Text = cost + 
							Jokes.Instance.JokesTree[Jokes.PRV_ID_MYSELF].fixedSum.ToString("full");
						break;
					case JokePerson.Person:
						this.lSumm.Text = cost + 
							Jokes.Instance.JokesTree[Jokes.PRV_ID_PERSON].fixedSum.ToString("full");
						break;
				}
			}
		}

		public SmsJoke SelectedSmsJoke
		{
			get
			{
				return this.selSmsJoke;
			}
		}

		public override string HeaderText
		{
			get
			{
				return "Отправить SMS";
			}
			set
			{
			}
		}

		protected override ArrangementControl Buttons
		{
			get
			{
				if (buttons == null)
				{
					buttons = new ArrangementControl();
					
					AlphaImageControl btnOk = new AlphaImageControl(
						"go_actv.png", "go_psv.png", "Вперёд");
					btnOk.Click += new EventHandler(OnNext);

					buttons.Controls.Add(btnOk);
				}

				return buttons;
			}
		}

		private void OnNext(object sender, EventArgs e)
		{
			// Only the third option needs a specific SMS joke from the list; the other two use a
			// fresh SmsJoke that carries only the person.
			if (selPerson == JokePerson.Person)
			{
				SmsJokesListView smsJokes = new SmsJokesListView();
				// SmsJokesListView goes back before raising its Complete, so this handler runs
				// after the list screen has been left.
				smsJokes.Complete += delegate(object o, EventArgs args)
				{
					this.selSmsJoke = smsJokes.SelectedSmsJoke;
					this.selSmsJoke.Person = this.selPerson;

					if (Complete != null)
						Complete(this, EventArgs.Empty);
				};
				ScreenManager.GoForward(smsJokes);
			}
			else
			{
				this.selSmsJoke = new SmsJoke();
				this.selSmsJoke.Person = this.selPerson;

				if (Complete != null)
					Complete(this, EventArgs.Empty);
			}
		}

		#endregion

		#region OVERRIDES

		protected override Control Contents { get { return contents; } }

		public bool HandleSip
		{
			get { return true; }
		}

        public override ContentsResizeMode ResizeMode
        {
            get
            {
                // Unlike the other screens here, all contents are resized, not only labels; the
                // setter ignores assignments.
                return ContentsResizeMode.ResizeAll;
            }
            set
            {
            }
        }

		#endregion
	}
}
