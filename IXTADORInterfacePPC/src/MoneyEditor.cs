/*
 * Edits a Money amount as two digit-only boxes, roubles and kopecks, each followed by a caption
 * label, and raises ValueChanged whenever either box's text changes. Value parses the boxes on
 * read and writes them on assignment. OnResize lays the four parts out in one row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using IXTADOR.Core;
using IXTADOR.Net;


namespace IXTADOR.Interface.PPC
{
	public class MoneyEditor:Control
	{
		#region Events
		public event EventHandler ValueChanged;
		#endregion

		#region private
		
		IXTADOR.Core.Money value;

		#endregion
		public MoneyEditor():this(new IXTADOR.Core.Money(0,0))
		{}
		private MaskedEdit tbRub=new MaskedEdit();
		private Label lRub=new Label();
		private MaskedEdit tbCop=new MaskedEdit();
		private Label lCop=new Label();

		public MoneyEditor(Money value)
		{
			tbRub.TextChanged+=new EventHandler(tb_TextChanged);
			tbCop.TextChanged+=new EventHandler(tb_TextChanged);
			

			tbRub.StdInputMask=MaskedEdit.InputMaskType.DigitsOnly;
			tbCop.StdInputMask=MaskedEdit.InputMaskType.DigitsOnly;
			// Up to eight rouble digits and two kopeck digits.
			tbRub.MaxLength=8;
			tbCop.MaxLength=2;
			Value=value;

			InitItems();
		}

		private void tb_TextChanged(object sender, EventArgs e)
		{
			if(ValueChanged!=null)
				ValueChanged(this, EventArgs.Empty);
		}

		private void InitItems()
		{
			lRub.Text="руб.";
			lCop.Text="коп.";
			lCop.Font=lRub.Font=VisualStyle.TitleFont;

			Controls.Add(tbRub);
			Controls.Add(lRub);
			Controls.Add(tbCop);
			Controls.Add(lCop);
		}

		int rubTextWidth;
		int copTextWidth;
		int copBoxWidth;

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			using(Graphics g=this.CreateGraphics())
			{
				// Widths come from the current font plus padding. The kopeck box is sized to fit
				// two digits plus 15 pixels.
				rubTextWidth=(int)g.MeasureString(lRub.Text,Font).Width+5;
				copTextWidth=(int)g.MeasureString(lCop.Text,Font).Width+5;
				copBoxWidth=(int)g.MeasureString("99",Font).Width+15;
			}
			int h=tbCop.Height;
			// Placed from the right edge leftwards; the rouble box takes whatever width remains,
			// starting at 0.
			lCop.Bounds=new Rectangle(ClientRectangle.Right-copTextWidth,0,copTextWidth,h);
			tbCop.Bounds=new Rectangle(lCop.Left-copBoxWidth,0,copBoxWidth,h);
			lRub.Bounds=new Rectangle(tbCop.Left-rubTextWidth,0,rubTextWidth,h);
			tbRub.Bounds=new Rectangle(0,0,
				ClientRectangle.Width-(lCop.Width+tbCop.Width+lRub.Width),h);

			Height=tbRub.Height+1;
		}

		public IXTADOR.Core.Money Value
		{
			get
			{
				string sRub=tbRub.Value.Trim();
				string sCop=tbCop.Value.Trim();
				// Empty boxes count as zero, so rouble text 12 with empty kopecks gives
				// Money(12,0).
				if(tbRub.Value.Trim()==string.Empty)
					sRub="0";
				if(tbCop.Value.Trim()==string.Empty)
					sCop="0";

				value=new IXTADOR.Core.Money(int.Parse(sRub),int.Parse(sCop));
				return value;
			}
			set
			{
				this.value=value;

				// Zero parts are shown as empty boxes, so assigning Money(0,0) clears both,
				// matching how the getter reads empty as 0.
				tbRub.Value=value.Rub==0?string.Empty:value.Rub.ToString();
				tbCop.Value=value.Cop==0?string.Empty:value.Cop.ToString();
			}
		}
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor=value;
				lCop.BackColor=lRub.BackColor=value;
			}
		}

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font=value;
				tbRub.Font=tbCop.Font=value;
			}
		}


		bool enabled=true;

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if(enabled!=value)
				{
					// The new state is applied to both boxes and both labels at once, and only
					// when it changes.
					lCop.Enabled=lRub.Enabled=tbRub.Enabled=tbCop.Enabled=enabled=value;
				}
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			tbRub.Focus();
		}

	}
}
