namespace IXTADOR.Basics
{
	/// <summary>
	/// Contains information to create a message box dialog
	/// </summary>
	public class DialogMessage
	{
		/// <summary>
		/// Empty instance of DialogMessage, <c>text = "", caption = "", icon = None</c>.
		/// </summary>
		public readonly static DialogMessage Empty = new DialogMessage();
		
		/// <summary>Caption text to appear</summary>
		public string caption;
		
		/// <summary>Text to appear</summary>
		public string text;

		/// <summary>Icon type</summary>
		public IconType icon;

		/// <summary>
		/// DialogMessage constructor
		/// </summary>
		public DialogMessage()
		{
			// Fields are set to empty strings rather than left null, so code that shows the shared
			// Empty instance can read caption and text without null checks.
			this.caption = string.Empty;
			this.text = string.Empty;
			this.icon = IconType.None;
		}

		/// <summary>
		/// DialogMessage constructor
		/// </summary>
		/// <param name="text">Text to display</param>
		/// <param name="caption">Caption text</param>
		public DialogMessage(string text, string caption)
		{
			// This overload leaves icon at its default of None (0); caption and text are stored as
			// given, including null.
			this.text = text;
			this.caption = caption;
		}

		/// <summary>
		/// DialogMessage constructor
		/// </summary>
		/// <param name="text">Text to display</param>
		/// <param name="caption">Caption text</param>
		/// <param name="icon">Icon type</param>
		public DialogMessage(string text, string caption, IconType icon): this(text, caption)
		{
			this.icon = icon;
		}
		
		/// <summary>Enumerator of valid icon types</summary>
		public enum IconType
		{
			/// <summary>
			/// The values step by 0x10, so an icon type never overlaps the low bits of a combined
			/// flag value.
			/// </summary>
			None = 0,
			Hand = 0x10,
			Question = 0x20,
			Exclamation = 0x30,
			Asterisk = 0x40,
		}
	}
}
