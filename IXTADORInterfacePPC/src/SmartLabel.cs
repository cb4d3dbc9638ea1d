/*
 * Draws text wrapped to its own width and sets its height to fit. A resize or a text change splits
 * the text into mLines, and the height becomes the line count times a fixed line height. Painting
 * draws the lines directly, or through a cached bitmap when DoubleBuffer is on.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace IXTADOR.Interface.PPC{
	/// <summary>
	/// Лейбл, автоматически подстраивающий свою высоту под текст.
	/// </summary>
	public class SmartLabel: Control{
		protected string mText;
		/// <summary>
		/// Created once in the constructor, used to measure characters while wrapping, and disposed
		/// in Dispose.
		/// </summary>
		protected readonly Graphics mGraph;
		protected readonly SolidBrush mBrush;
		protected readonly Font mFont;
		protected bool mDoubleBuffer;
		protected Bitmap mBuffer;
		protected bool mNeedRefreshBuffer;
		protected bool mNeedUpdateLines;
		protected System.Collections.ArrayList mLines = new System.Collections.ArrayList();
		protected int mLineHeight = -1;
		protected ContentAlignment mAlignment = ContentAlignment.TopLeft;
		private int mLastWidth, mLastHeight;

		public SmartLabel(){
			mGraph = CreateGraphics();
			mBrush = new SolidBrush(base.ForeColor);
			mFont = VisualStyle.PlainTextFont;
			// Measured once from "W"; each line is drawn at a multiple of this height.
			mLineHeight = (int)mGraph.MeasureString("W", mFont).Height;
		}

		public bool DoubleBuffer{
			get{ return mDoubleBuffer; }
			set{
				if (mDoubleBuffer == value)
					return;

				mDoubleBuffer = value;

				// Turning buffering on marks the bitmap for rebuilding, and turning it off frees
				// the bitmap.
				if (mDoubleBuffer)
					mNeedRefreshBuffer = true;
				else{
					if (mBuffer != null)
						mBuffer.Dispose();
					mBuffer = null;
				}
				if (Visible)
					Refresh();
			}
		}

		public ContentAlignment TextAlign{
			get { return mAlignment; }
			set{
				if (mAlignment == value)
					return;

				mAlignment = value;

				mNeedRefreshBuffer = mDoubleBuffer;

				if (Visible)
					Refresh();
			}
		}

		public string GetLine(int index){
			return (string)mLines[index];
		}
				
		#region Text
		protected override void OnTextChanged(EventArgs e) {
			mText = Text;
			// A label already sized wraps the new text at its width and takes its height, as in
			// OnResize.
			if (mLastWidth > 0){
				UpdateLines(mLastWidth);
				Height = mLineHeight * mLines.Count;
				mNeedRefreshBuffer = mDoubleBuffer;
				Invalidate();
			}
			base.OnTextChanged(e);
		}
		#endregion
		#region Dimension
		protected override void OnResize(EventArgs e){
			// Before a parent is set, resizes are ignored.
			if (Parent == null)
				return;

			bool changedHeight =  mLastHeight != Height;
			bool changedWidth = mLastWidth != Width;

			mLastHeight = Height;
			mLastWidth = Width;

			if (!changedHeight && !changedWidth){
				// Размер не изменён
				mNeedUpdateLines = false;
				mNeedRefreshBuffer = false;
				return;
			}
			// Setting Height raises OnResize again with a changed height. That pass rewraps at the
			// same width and arrives at the same height.
			UpdateLines(mLastWidth);
			Height = mLineHeight * mLines.Count;
			mNeedUpdateLines = true;
			mNeedRefreshBuffer = true;
			base.OnResize(e);
		}

		/// <summary>
		/// Обновляет массив строк, в соответствии с максимальной шириной текста.
		/// </summary>
		protected virtual void UpdateLines(int maxWidth){
			if (mText == null){
				return;
			}

			mLines.Clear();
			// Координата последнего пробела
			int lastSpaceCoord = -1;
			// Start index of the current line. lastSpaceCoord is moved here at each break, and a
			// space counts only when it lies after this index.
			int lastNLCoord = 0;
			int width = 0; 
			for (int i=0, len = mText.Length; i<len; i++){
				char currentChar = mText[i];
				if (currentChar == '\n'){
					mLines.Add(mText.Substring(lastNLCoord, i - lastNLCoord));
					lastNLCoord = lastSpaceCoord = i + 1;
					width = 0;
					continue;
				}
				if (currentChar == ' ')
					lastSpaceCoord = i;

				width += (int)mGraph.MeasureString(currentChar.ToString(), mFont).Width;

				// Example with characters 10 wide and maxWidth 30: "ab cd" reaches 30 at the space
				// and wraps after it, giving "ab " and "cd". "abcd" has no space, so the line
				// breaks before the overflowing character, giving "ab" and "cd". Math.Max keeps at
				// least one character per line, so the loop always advances.
				if (width >= maxWidth){
					int wrapCoord = lastSpaceCoord > lastNLCoord ? lastSpaceCoord + 1 : Math.Max(i, lastNLCoord + 1);
					mLines.Add(mText.Substring(lastNLCoord, wrapCoord - lastNLCoord));
					width = 0;
					lastSpaceCoord = lastNLCoord  = wrapCoord;
					i = wrapCoord - 1;
				}
			}
			// The remainder after the last break is always added, so empty text yields one empty
			// line.
			mLines.Add(mText.Substring(lastNLCoord));
			mLines.TrimToSize();
			mNeedUpdateLines = false;
		}
		#endregion
		#region Drawing
		protected override void OnPaint(PaintEventArgs e){
			if (!mDoubleBuffer){
				DrawLayout(e.Graphics);
				return;
			}
			if (mNeedRefreshBuffer){
				RebuildBuffer();
				// This paint draws nothing. The Refresh at the end of RebuildBuffer starts a new
				// paint that copies the fresh bitmap.
				return;
			}
			e.Graphics.DrawImage(mBuffer, 0, 0);
		}

		protected virtual void RebuildBuffer(){
			if (mBuffer != null)
				mBuffer.Dispose();
			mBuffer = new Bitmap(Width, Height);
			using (Graphics g = Graphics.FromImage(mBuffer)){
				// The bitmap covers the whole control and is cleared with BackColor, which is why
				// OnPaintBackground skips the background while buffering.
				g.Clear(BackColor);
				DrawLayout(g);
			}
			mNeedRefreshBuffer = false;
			Refresh();
		}

		protected virtual void DrawLayout(Graphics g){
			int lineCount = mLines.Count;
			int offsetX = 0;
			for (int i = 0; i < lineCount; i++){
				string line = (string)mLines[i];
				switch (mAlignment){
					// TopCenter and TopRight offset each line by its measured width; any other
					// alignment draws at x 0.
					case ContentAlignment.TopCenter: {
							offsetX = Width / 2 - (int)g.MeasureString(line, mFont).Width / 2;
							break;
                        }
					case ContentAlignment.TopRight: {
							offsetX = Width - (int)g.MeasureString(line, mFont).Width;
							break;
						}
				}
				g.DrawString(line, mFont, mBrush, offsetX, i * mLineHeight);
			}
		}

		/// <summary>
		/// Перерисовывает background только в случае если используется single-buffering 
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e){
			if (!mDoubleBuffer){
				base.OnPaintBackground(e);
			}
		}
		protected override void Dispose(bool disposing){
			if (mGraph != null)
				mGraph.Dispose();
			if (mBuffer != null)
				mBuffer.Dispose();
			if (mBrush != null)
				mBrush.Dispose();
			mLines = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
