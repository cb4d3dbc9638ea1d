// Stand-in for Microsoft.WindowsCE.Forms.Notification, the Pocket PC's pop-up bubble with HTML
// text. A small window shows the caption, the text without its tags and one button for each
// submit input of the HTML form; a button raises ResponseSubmitted with "ACTION?NAME=VALUE".
using System;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public delegate void ResponseSubmittedEventHandler(object sender, ResponseSubmittedEventArgs e);

	public class ResponseSubmittedEventArgs : EventArgs
	{
		private readonly string response;

		public ResponseSubmittedEventArgs(string response)
		{
			this.response = response;
		}

		public string Response
		{
			get { return response; }
		}
	}

	public class Notification
	{
		private Form window;
		private bool visible;

		public string Caption { get; set; }
		public string Text { get; set; }
		public Icon Icon { get; set; }

		public event ResponseSubmittedEventHandler ResponseSubmitted;

		public bool Visible
		{
			get { return visible; }
			set
			{
				visible = value;
				// The window belongs to the thread of the program's first form.
				Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
				if (owner != null && owner.InvokeRequired)
					owner.BeginInvoke(new MethodInvoker(Update));
				else
					Update();
			}
		}

		private void Update()
		{
			if (window != null)
			{
				window.Dispose();
				window = null;
			}
			if (visible)
			{
				window = Build();
				window.Show();
			}
		}

		private Form Build()
		{
			string html = Text ?? string.Empty;
			Form f = new Form();
			f.Text = Caption;
			f.FormBorderStyle = FormBorderStyle.FixedSingle;
			f.MinimizeBox = f.MaximizeBox = false;
			if (Icon != null)
				f.Icon = Icon;
			f.TopMost = true;
			f.StartPosition = FormStartPosition.CenterScreen;
			f.AutoSize = true;
			f.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.FlowDirection = FlowDirection.TopDown;
			panel.AutoSize = true;
			f.Controls.Add(panel);

			// Unlike the device's bubble, which renders the HTML itself, this stub shows plain
			// text: only <br> becomes a line break, other tags are dropped and &nbsp; is the only
			// entity decoded.
			string text = Regex.Replace(html, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, "<[^>]*>", string.Empty).Replace("&nbsp;", " ");
			Label label = new Label();
			label.AutoSize = true;
			label.MaximumSize = new Size(220, 0);
			label.Text = text.Trim();
			panel.Controls.Add(label);

			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.AutoSize = true;
			panel.Controls.Add(buttons);
			Match form = Regex.Match(html, "<form[^>]*\\saction\\s*=\\s*[\"']?([^\"'\\s>]*)", RegexOptions.IgnoreCase);
			string action = form.Success ? form.Groups[1].Value : string.Empty;
			foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
			{
				if (Attribute(input.Value, "type").ToLower() != "submit")
					continue;
				string response = action + "?" + Attribute(input.Value, "name") + "=" + Attribute(input.Value, "value");
				Button b = new Button();
				b.AutoSize = true;
				b.Text = Attribute(input.Value, "value").Trim();
				b.Click += delegate
				{
					if (ResponseSubmitted != null)
						ResponseSubmitted(this, new ResponseSubmittedEventArgs(response));
				};
				buttons.Controls.Add(b);
			}
			return f;
		}

		private static string Attribute(string tag, string name)
		{
			Match m = Regex.Match(tag, "\\s" + name + "\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]*))", RegexOptions.IgnoreCase);
			return m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value;
		}
	}
}
