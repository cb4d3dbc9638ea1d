/*
 * List screen of phone jokes with a lazily created shared instance. Activating an item starts a
 * chain of screens: first a phone-number editor, then a JokeSubmitView for the selected joke. On
 * acceptance the joke runs behind a modal wait screen, and its callback returns home and shows the
 * resulting message.
 */
using System;
using System.Windows.Forms;

using Global = IXTADOR.Core.Global;
using IXTADOR.Basics.Jokes;

namespace IXTADOR.Interface.PPC
{
	public class PhoneJokesListView : JokesListView
	{
		private static PhoneJokesListView instance = null; 

		#region PUBLIC

		public static PhoneJokesListView Instance
		{
			get
			{
				// If the constructor throws, its error is shown and null is returned; the next
				// access tries again.
				if (instance == null) {
					Cursor.Current = Cursors.WaitCursor;
					Cursor.Show();
					try {
						instance = new PhoneJokesListView();
					} catch (Exception ex) {
						ScreenManager.ShowMessageBox(ex.Message);
					} finally {
						Cursor.Current = Cursors.Default;
					}
				}
				return instance;
			}

		}

		#endregion

		#region INTERNAL

		#region CONSTRUCTORS

		protected PhoneJokesListView() : base()
		{
			// ConvertAll with an identity helper turns the list of PhoneJoke into the list of Joke
			// the base class works with.
			this.Jokes = IXTADOR.Basics.Jokes.Jokes.Instance.PhoneJokes.ConvertAll<Joke>(PhoneJokeToJoke);
		}

		#endregion

		public override void OnItemActivate(object sender, EventArgs e)
		{
			TelNumberEditor editor = new TelNumberEditor();

			editor.Complete += delegate(object o, EventArgs args)
			{
				// The selection is read when the editor finishes, not when the item was activated.
				// No selection, or a tag that is not a PhoneJoke, ends the chain without any
				// message.
				if (this.list.SelectedItem == null)
					return;

				PhoneJoke pj = this.list.SelectedItem.Tag as PhoneJoke;

				if (pj == null)
					return;

				// The entered number is written into the joke before the submit view is built, so
				// DoJoke later runs with it.
				pj.Fields.Account.value = editor.Value;
				
				JokeSubmitView view = new JokeSubmitView(pj);
				view.Accept += delegate(object obj, EventArgs args1)
				{
					pj.DoJoke(new IXTADOR.Core.ProgressDelegate(ScreenManager.ShowModalWaitScreenUncancellable),
						(obj1, pe) =>
						{
							ScreenManager.GoHome();
							ScreenManager.ShowMessageBox(pe.Message);
						}
					);
				};
				ScreenManager.GoForward(view);
			
			};
			ScreenManager.GoForward(editor);
		}

		#endregion

		#region HELPERS

		private Joke PhoneJokeToJoke(PhoneJoke pj)
		{
			return pj;
		}

		#endregion
	}
}
