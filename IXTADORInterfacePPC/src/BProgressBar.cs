using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC
{
	/// <summary>
	/// Простейший прогрессбар
	/// </summary>
	public class BProgressBar : System.Windows.Forms.Control
	{
		#region ВНУТРЕННИЕ ПЕРЕМЕННЫЕ
		private int _minimum;
		private int _maximum = 100;
		private int _value;
		private Color _borderColor = Color.Black;
		#endregion

		#region СОБЫТИЯ 

		/// <summary>
		/// Событие, возникающее при изменении положения минимальной позиции
		/// </summary>
		public event EventHandler MinimumChanged;
		/// <summary>
		/// Событие, возникающее при изменении положения максимальной позиции
		/// </summary>
		public event EventHandler MaximumChanged;
		/// <summary>
		/// Событие, возникающее при изменении текущего прогресса
		/// </summary>
		public event EventHandler ValueChanged;
		#endregion

		public BProgressBar()
		{
			BackColor = Color.LightGray;//default set
		}

		#region СВОЙСТВА
		// МИНИМУМ
		/// <summary>
		/// Минимальная позиция
		/// </summary>
		public int Minimum
		{
			get
			{
				return _minimum;
			}
			set
			{
				if (_minimum!=value)
				{
					_minimum=value ;
					this.Invalidate();
					if (this.MinimumChanged != null)
					{
						this.MinimumChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		// МАКСИМУМ
		/// <summary>
		/// Максимальная позиция
		/// </summary>
		public int Maximum 
		{
			get
			{
				return _maximum;
			}
			set
			{
				if (_maximum!=value)
				{
					_maximum = value;
					this.Invalidate();
					if (this.MaximumChanged != null)
					{
						this.MaximumChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		// ТЕКУЩЕЕ ПОЛОЖЕНИЕ
		/// <summary>
		/// Текущая позиция прогресса
		/// </summary>
		public int Value 
		{
			get
			{
				return _value;
			}
			set
			{
				if (_value!=value)
				{
					_value = value;
					this.Invalidate();
					if (this.ValueChanged != null)
					{
						this.ValueChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		// ЦВЕТ РАМКИ
		/// <summary>
		/// Цвет рамки
		/// </summary>
		public Color BorderColor
		{
			get
			{
				return _borderColor;
			}
			set
			{
				if (_borderColor!=value)
				{
					_borderColor=value;
					this.Invalidate();
				}
			}
		}
		#endregion

		#region ОСНОВНОЙ МЕТОД
		/// <summary>
		/// The fill width scales Value - Minimum against the range (Maximum - Minimum); for example,
		/// width 101, range 100 and Value 50 above Minimum gives a fill 50 pixels wide.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// calls the base class OnPaint
			base.OnPaint(e);
			Graphics g=e.Graphics;
			// рамка
			Rectangle r;
			Rectangle area=ClientRectangle;
			r = new Rectangle(area.X,ClientRectangle.Y,ClientRectangle.Width-1,ClientRectangle.Height-1);
			using(Pen pen=new Pen(_borderColor))
				g.DrawRectangle(pen,r);
			int padw=1;
			int padh=1;
			// range between minimum and maximum
			int w=_maximum-_minimum;
			// An empty or inverted range draws only the border, which also avoids dividing by zero
			// below.
			if(w<=0) return;
			// position to draw to
			int x2=((r.Width-padw) * (_value-_minimum)/w);

			Rectangle Crect;
			// draw the progress
			Crect=new Rectangle(r.X+padw,r.Y+padh, x2, r.Height-padh);
			using(SolidBrush brush=new SolidBrush(this.ForeColor))
				g.FillRectangle(brush,Crect);
		}
		#endregion
	}
}
