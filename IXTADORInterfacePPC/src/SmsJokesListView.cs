/*
 * List of SMS jokes used as a picker: activating an item leaves the screen and raises Complete,
 * and the subscriber reads the choice from SelectedSmsJoke. Instance lazily creates and keeps one
 * shared copy, while the public constructor also allows separate ones.
 */
using System;
using System.Windows.Forms;

using IXTADOR.Basics.Jokes;
using Global = IXTADOR.Core.Global;

namespace IXTADOR.Interface.PPC
{
	public class SmsJokesListView : JokesListView
	{
		private static SmsJokesListView instance = null; 

		public event EventHandler Complete = null;

		#region CONTROLS

		private Control contents = new Control();
		private Label lTitle = new Label();

		#endregion

		#region INTERNAL

		#region CONSTRUCTORS
		
		public SmsJokesListView()
			: base()
		{
			// Identity conversion turns the SmsJoke list into the Joke list the base class
			// expects.
			this.Jokes = IXTADOR.Basics.Jokes.Jokes.Instance.SmsJokes.ConvertAll<Joke>(SmsJokeToJoke);
		}

		#endregion

		public static SmsJokesListView Instance
		{
			get
			{
				if (instance == null)
					instance = new SmsJokesListView();
				return instance;
			}

		}

		public override string HeaderText
		{
			get
			{
				return "От кого хотите послать SMS";
			}
			set
			{
			}
		}

		public override void OnItemActivate(object sender, EventArgs e)
		{
			// Goes back first and then notifies, so subscribers act once this list is no longer
			// the current screen.
			ScreenManager.GoBack();
			if (Complete != null)
				Complete(this, EventArgs.Empty);
		}

		public SmsJoke SelectedSmsJoke
		{
			get
			{
				// Reads the current selection at call time, and yields null when the selected
				// item's tag is not an SmsJoke.
				return this.list.SelectedItem.Tag as SmsJoke;
			}
		}

		private Joke SmsJokeToJoke(SmsJoke sj)
		{
			return sj;
		}
	
		#endregion
	}
}
