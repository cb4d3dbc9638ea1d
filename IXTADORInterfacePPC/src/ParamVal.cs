using System;
using System.Drawing;
using System.Windows.Forms;

namespace IXTADOR.Interface.PPC {
	/// <summary>
	/// Draws a bold label on the left and a regular-font value directly after it. The control
	/// widens to fit both and takes the label's height.
	/// </summary>
	public class ParamVal : Control {
        	/// <summary>
		/// Allows vendor to set param string, and it will show in the left of the control.
		/// </summary>
		public string param=String.Empty; // label of the left
		private Rectangle recParam;

		/// <summary>
		/// Allows vendor to set value string, and it will show in the right of the control.
		/// </summary>
		public string val=String.Empty;
		private Rectangle recVal;
		
		private Font bold;
		private StringFormat format;

		public ParamVal () {
			format=new StringFormat();
			format.Alignment=format.LineAlignment=StringAlignment.Near;
			this.ParentChanged+= new EventHandler(OnParentChanged);
			// Built from the font at construction time, so later Font changes do not affect the
			// label.
			bold=new Font(this.Font.Name,this.Font.Size,FontStyle.Bold);
		}

		/// <summary>
		/// Creates ParamVal with arguments.
		/// 'param' param to set.
		/// 'valu' value to set. In this case 'valu' could have null value. Other possible - valu.ToString().
		/// </summary>
		/// <param name="param"></param>
		/// <param name="valu"></param>
		public ParamVal(string param, object valu):this() {
			this.param=param;
			// A null value shows a fixed placeholder text instead of an empty string.
			if(valu==null) 
				this.val="Нет данных";
			else 
				this.val=valu.ToString();
		}


		protected override  void OnPaint(PaintEventArgs e) {
			base.OnPaint (e);

			using(SolidBrush brush=new SolidBrush(VisualStyle.PlainTextForeColor)) {
				e.Graphics.DrawString(param, bold,  brush, recParam, format);
				e.Graphics.DrawString(val, this.Font, brush, recVal, format);
			}
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				bold.Dispose();
				format.Dispose();
			}
			base.Dispose(disposing);
		}

		protected override  void OnResize(EventArgs e) {
			base.OnResize (e);

			Graphics g=this.CreateGraphics();
			
			Size param=g.MeasureString(this.param,bold).ToSize();
			Size val=g.MeasureString(this.val,this.Font).ToSize();

			// rectangles
			recParam=new Rectangle(0,0,param.Width, param.Height);
			// The value box uses the label's height. E.g. label 60x14 and value 40x16 give
			// (0,0,60,14) and (60,0,40,14), width at least 100, height 14.
			recVal=new Rectangle(recParam.Right,0, val.Width, param.Height);
	
			// Width only grows here; it never shrinks back.
			if(this.Width<val.Width+param.Width) this.Width=val.Width+param.Width;
			this.Height=param.Height;

			g.Dispose();
		}

		/// <summary>
		/// These setters neither re-measure nor repaint; call Refresh afterwards.
		/// </summary>
		public string Param {
			get { return this.param;}
			set {
				if(this.param!=value) 
						this.param=value;
			}
		}

		public string Value {
			get { return this.val;}
			set {
				if(this.val!=value) {
						this.val=value;
				}
			}
		}

		/// <summary>
		/// Re-measures before repainting so changed text gets new rectangles.
		/// </summary>
		public override void Refresh() {
			this.OnResize(EventArgs.Empty);
			base.Refresh ();
		}

	// Private Methods
		
		private void OnParentChanged(object sender, EventArgs e) {
			// Copies the parent's colour once when attached; later parent changes are not
			// followed.
			if(this.Parent!=null) this.BackColor=this.Parent.BackColor;
		}
	}
}
