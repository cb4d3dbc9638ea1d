/*
 * Shows a list of jokes as rows of an icon and a description on a typical screen, and leaves the
 * reaction to a chosen row to subclasses. Assigning a different list to Jokes rebuilds the rows
 * and then raises JokesChanged. Each row carries its joke in Tag for the subclass's
 * OnItemActivate.
 */
using	System;
using	System.Collections.Generic;
using	System.ComponentModel;
using	System.Drawing;
using	System.Windows.Forms;
using	IXTADOR.Core;
using	IXTADOR.Basics;
using	IXTADOR.Basics.Jokes;
namespace IXTADOR.Interface.PPC
{
	public abstract class JokesListView : TypicalScreen, ISipScreenable
	{
		protected BListView list = new BListView();
		private List<Joke> jokes;
		public JokesListView()
		{
			list.ItemActivate += new EventHandler(OnItemActivate);
			list.NoItemsMessage = "Список розыгрышей не найден";
		}
		#region ISipScreenable Members

		public bool HandleSip
		{
			get
			{
				return false;
			}
		}

		#endregion
		#region List
		public virtual void RefreshList()
		{
			list.Clear();
			Font font = VisualStyle.PlainTextFont;
			Graphics g = this.CreateGraphics();
			BListItem lvi;
			Cell c1, c2;
			// Each row gets two cells. The first is a picture chosen by joke kind and sized to its
			// bitmap. The second is the description, sized to its measured text width plus five
			// pixels.
			foreach(Joke j in Jokes)
			{
				lvi = new BListItem();
				c1 = new Cell();
				if(j is PhoneJoke)
				{
					c1.Bitmap = ResourceManager.LoadBitmap("joke.png");
				}
				else
				{
					c1.Bitmap = ResourceManager.LoadBitmap("sms.png");
				}
				c1.Width = c1.Bitmap.Width;
				lvi.Cells.Add(c1);

				c2 = new Cell(j.Description);
				c2.Font = font;
				c2.Width = (int)g.MeasureString(c2.Text, font).Width + 5;
				lvi.Cells.Add(c2);
				// The joke is kept on the row so an activation handler can get it back from the
				// selected item.
				lvi.Tag = j;
				list.Add(lvi);
			}
			g.Dispose();
			list.RefreshItems();
		}

		public List<Joke> Jokes
		{
			get { return jokes; }
			set 
			{ 
				// Assigning the same list again does nothing: the rows are not rebuilt and no
				// event is raised.
				if(jokes != value)
				{
					jokes = value;
					RefreshList();
					if(JokesChanged != null) JokesChanged(this, EventArgs.Empty);
				}
			}
		}
		#endregion
		#region Overrides
		public override string HeaderText
		{
			set{}
			get{return "Выберите розыгрыш";}
		}
		protected override ArrangementControl Buttons
		{
			get{return null;}
		}
		protected override Control Contents
		{
			get{return list;}
		}
		#endregion

		#region Event
		public event EventHandler JokesChanged;
		#endregion

		public override ContentsResizeMode ResizeMode
		{
			get {return ContentsResizeMode.None;}
			set{}
		}
		#region Events
		public abstract void OnItemActivate(object sender, EventArgs e);
		#endregion
	}
}
