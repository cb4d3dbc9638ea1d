/*
 * Text box that limits input in one of four modes: digits only, letters from the romans set only,
 * either of those, or a positional mask. In mask mode, SetupMask compiles the mask string into
 * m_format and m_posNdx. m_format is a template of literal characters with the placeholder in each
 * input slot, and m_posNdx maps each template position back to its mask character. The key
 * handlers keep the selection on one slot at a time and write typed characters slot by slot. A
 * slot whose pattern contains a space is optional. Value strips the template back to the entered
 * characters, and its setter spreads raw characters over the slots.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
namespace IXTADOR.Interface.PPC 
{
    public class MaskedEdit : TextBoxBonus 
    {
        public enum InputMaskType 
        {
            None,
            DigitsOnly,
            RomanOnly,
            RomanOrNumbersOnly,
            MaskedType,
        };

        private InputMaskType m_maskType;
        /// <summary>
        /// Placeholder shown in every empty slot of m_format; a space by default.
        /// </summary>
        private char m_inpChar = ' ';
        /// <summary>
        /// The InputMask and StdInputMask setters keep each other in step. These two flags mark
        /// which setter is running, so that neither setter calls the other back a second time.
        /// </summary>
        private bool m_maskChg;
        private bool m_stdmaskChg;
        private Hashtable m_regexps;
        /// <summary>
        /// Keys are positions in m_format and values are positions in m_mask. They differ after a
        /// backslash escape, because the escape's two mask characters produce only one template
        /// character.
        /// </summary>
        private Hashtable m_posNdx;
        /// <summary>
        /// Anchor of a Shift selection: the slot where the caret last landed without Shift. The
        /// Shift handlers compare the selection start with it to decide whether the selection grows
        /// or shrinks.
        /// </summary>
        private int m_caret;
        private string m_mask;
        /// <summary>
        /// In mask mode this has the same length as the displayed text, because MaxLength is set to
        /// its length; Prev, Next and the key handlers rely on that.
        /// </summary>
        private string m_format;
        private const char MASK_KEY = '@';
        /// <summary>
        /// When true, input that does not fit the mask raises an ApplicationException instead of
        /// being ignored.
        /// </summary>
        private bool m_errInvalid = false;
        /// <summary>
        /// Counts of required slots (pattern without a space) and optional slots (pattern with a
        /// space). The Value setter accepts only strings whose length lies between m_reqdCnt and
        /// m_reqdCnt plus m_optCnt.
        /// </summary>
        private int m_reqdCnt;
        private int m_optCnt;

        //операторы, которым прекрасно подошло бы более простое регулярное слово, 
        //но оно не подошло  - нужно было параметром принимать массив символов :(    
        private string romans = "qwertyuiopasdfghjklzxcvbnm";
        private string digits = "0123456789";
        

        public MaskedEdit() 
        {
            this.m_maskType = InputMaskType.None;
            this.m_inpChar = ' ';
            this.m_mask = "";
            this.m_format = "";
            this.m_caret = 0;
            this.m_errInvalid = false;
            base.Multiline = false;
            // After each mouse click, snaps the selection onto an input slot, since a click can
            // leave the caret on a literal or between characters.
            MouseUp += new MouseEventHandler((object sender, MouseEventArgs meh) => { Reset(); });
        }

        public string Value 
        {
            get {
                // Outside mask mode Value is the text itself. In mask mode it walks the mask and
                // text together and keeps only slot characters that are neither a space nor the
                // placeholder. For mask "(000)000-00-00" and text "(123)456-78-90" it returns
                // "1234567890"; for invalid text it returns an empty string.
                if (m_maskType != InputMaskType.MaskedType)
                    return base.Text;
                string rtnStr = "";
                string mask = InputMask;
                string text = base.Text;

                if (IsValidString(text)) 
                {
                    int j = 0;
                    for (int i = 0; i < mask.Length; i += 1) 
                    {
                        if (IsMaskChar(mask[i])) 
                        {
                            if (text[j] != ' ' && text[j] != m_inpChar) 
                            {
                                rtnStr += text[j];
                            }
                        } 
                        else 
                        {
                            // An escape takes two mask characters but only one text character, so
                            // the mask index skips the escaped character while j advances once.
                            if (mask[i] == '\\') i++;
                        }
                        j++;
                    }
                }
                return rtnStr;
            }
            set {
                switch (m_maskType)
                {
                    default:
                        break;
                    case InputMaskType.None:
                        base.Text = value;
                        break;
                    case InputMaskType.DigitsOnly:
                        // Keeps only characters for which char.IsDigit is true and drops the rest
                        // without error.
                        System.Text.StringBuilder sDigit = new System.Text.StringBuilder(20);
                        for (int ii = 0; ii < value.Length; ++ii)
                        {
                            if (char.IsDigit(value[ii]))
                                sDigit.Append(value[ii]);
                        }
                        base.Text = sDigit.ToString();
                        sDigit = null;
                        break;
                    case InputMaskType.RomanOnly:
                        System.Text.StringBuilder sRomans = new System.Text.StringBuilder(30);
                        for (int ir = 0; ir < value.Length; ++ir)
                        {
                            char c = value[ir];
                            // The lowered character is looked up, so uppercase letters are kept
                            // too, in their original case.
                            string sc = c.ToString().ToLower();
                            if (romans.IndexOf(sc) != -1)
                            {
                                sRomans.Append(value[ir]);
                            }
                        }
                        base.Text = sRomans.ToString();
                        sRomans = null;
                        break;
                    case InputMaskType.RomanOrNumbersOnly:
                        System.Text.StringBuilder sAll = new System.Text.StringBuilder(30);
                        for (int iAll = 0; iAll < value.Length; ++iAll)
                        {
                            string sc = value[iAll].ToString().ToLower();
                            if ((romans.IndexOf(sc) != -1) ||(digits.IndexOf(sc) != -1))
                            {
                                sAll.Append(value[iAll]);
                            }
                        }
                        base.Text = sAll.ToString();
                        sAll = null;
                        break;
                    case InputMaskType.MaskedType:
                        string newText = "";

                        int vStrIdx = 0;
                        // Number of optional slots that can be filled: the characters left over
                        // after the required slots are served.
                        int extVals = value.Length - m_reqdCnt;

                        if (value == "")
                            base.Text = m_format;
                        else if ((value.Length >= m_reqdCnt) && (value.Length <= (m_reqdCnt + m_optCnt))) 
                        {
                            // Slots are filled left to right. A required slot always takes the
                            // next character; an optional slot takes one only while surplus
                            // characters remain. For mask "990" and value "45", m_reqdCnt is 1 and
                            // extVals is 1. The first optional slot takes '4', the second keeps
                            // the placeholder, and the required slot takes '5'.
                            for (int i = 0; i < m_format.Length; i++) 
                            {
                                // Once value is used up, the remaining slots keep the placeholder
                                // copied from m_format.
                                if ((vStrIdx < value.Length) && (m_format[i] == this.m_inpChar))
                                {
                                    if (((string) RegExps[InputMask[(int) m_posNdx[i]]]).IndexOf(' ') != -1) 
                                    {
                                        if (extVals > 0)
                                        {
                                            newText += value[vStrIdx++];
                                            extVals--;
                                        }
                                        else
                                            newText += m_format[i];
                                    }
                                    else
                                        newText += value[vStrIdx++];
                                }
                                else
                                    newText += m_format[i];
                            }
                        }
                        else if (m_errInvalid)
                        {
                            // Reached when the value's length is outside the range the slots
                            // allow.
                            throw new ApplicationException("Input String Does Not Match Input Mask");
                        }
                        // Nothing was built: the text was reset to the format or the value ignored
                        if (newText == "")
                            break;
                        // The built string is validated again, so a character that fails its
                        // slot's pattern rejects the whole value.
                        if (IsValidString(newText))
                        {
                            base.Text = newText;
                        }
                        else if (m_errInvalid)
                        {
                            throw new ApplicationException("Input String Does Not Match Input Mask");
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Checks the current text against the active mode. An empty text is invalid in the digit
        /// and letter modes but valid in None.
        /// </summary>
        public bool IsValid 
        {
            get {
                return IsValidString(base.Text);
            }
        }

        public bool ErrorInvalid
        {
            get
            {
                return m_errInvalid;
            }
            set
            {
                m_errInvalid = value;
            }
        }

        #region Overridden Properties
        /// <summary>
        /// These overrides expose only getters; Multiline is forced to false in the constructor.
        /// </summary>
        public override bool Multiline 
        {
            get {
                return base.Multiline;
            }
        }
        public int SelectionStart 
        {
            get {
                return base.SelectionStart;
            }
        }
        public override int SelectionLength 
        {
            get {
                return base.SelectionLength;
            }
        }
        public override string Text {
            get {
                return base.Text;
            }
            set {
                // In mask mode only a string of exactly template length that passes IsValidString
                // is taken. An empty string resets the display to the blank template.
                switch (m_maskType) {
                    case InputMaskType.MaskedType:
                        if (value == "") {
                            base.Text = m_format;
                        } else if (IsValidString(value) && value.Length == m_format.Length) {
                            bool inpValid = true;
                            // A slot whose character fails its pattern must hold the placeholder,
                            // and the loop stops at the first slot that does not. A string refused
                            // here is dropped without an exception, even when ErrorInvalid is set.
                            for (int i = 0; inpValid && i < m_format.Length; i++) {
                                if (m_format[i] == m_inpChar && !IsValidChar(value[i], (int) m_posNdx[i]))
                                    inpValid &= value[i] == m_inpChar;
                            }
                            if (inpValid)
                                base.Text = value;
                        } else if (m_errInvalid)
                            throw new ApplicationException("Input String Does Not Match Input Mask");
                        break;
                    default:
                        base.Text = value;
                        break;
                }
            }
        }
        public char InputChar {
            get {
                return m_inpChar;
            }
            // Changing the placeholder rebuilds the format in mask mode, because m_format is made of this
            // character.
            set {
                m_inpChar = value;
                if (m_maskType == InputMaskType.MaskedType)
                    InputMask = m_mask;
            }
        }
        public InputMaskType StdInputMask {
            get {
                return m_maskType;
            }
            set {
                // The flag stops the InputMask setter, if this call triggers it, from setting the
                // type back. Choosing None clears the mask unless this call came from the
                // InputMask setter. The digit and letter types leave m_mask and m_format as they
                // were.
                m_stdmaskChg = true;
                m_maskType = value;
                if (!m_maskChg) {
                    switch (value) {
                        case InputMaskType.None:
                            InputMask = "";
                            break;
                        case InputMaskType.MaskedType:
                            break;
                    }
                }
                m_stdmaskChg = false;
            }
        }
        public string InputMask {
            get {
                return m_mask;
            }
            set {
                // Unless called from StdInputMask, an empty mask switches to None and any other
                // mask to MaskedType. The flag stops StdInputMask from assigning the mask again.
                m_maskChg = true;
                m_mask = value;
                if (!m_stdmaskChg) {
                    switch (value) {
                        case "":
                            StdInputMask = InputMaskType.None;
                            break;
                        default:
                            StdInputMask = InputMaskType.MaskedType;
                            break;
                    }
                }
                SetupMask();
                // Text that still fits the rebuilt template is kept: Value = Value extracts its
                // characters and lays them into the new template. Otherwise the blank template is
                // shown.
                if (base.Text.Length == 0 ||! IsValidString(base.Text)) 
                    base.Text = m_format;
                else Value = Value;
                // The text limit equals the template length; Prev, Next and the key handlers use
                // MaxLength as that length.
                base.MaxLength = m_format.Length;
                m_maskChg = false;
            }
        }
       
        public override int MaxLength {
            get {
                return base.MaxLength;
            }
            set {
                // In mask mode outside the two setters, assignments are ignored so the limit stays
                // at the template length. CreateMask's own assignment is replaced when it later
                // sets InputMask.
                if (m_maskChg || m_stdmaskChg || StdInputMask != InputMaskType.MaskedType) {
                    base.MaxLength = value;
                }
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Checks a whole string against the current mode. None accepts anything, and the digit and
        /// letter modes reject an empty string.
        /// </summary>
        private bool IsValidString(string s) 
        {
            switch (m_maskType)
            {
                case InputMaskType.None :
                    return true;
                case InputMaskType.DigitsOnly:
                    if (s.Length == 0) return false;
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (!char.IsDigit(s[i]))
                            return false;
                    }
                    return true;
                case InputMaskType.RomanOnly:
                    if (s.Length == 0) return false;
                    for (int i = 0; i < s.Length; i++)
                    {
                        // The character is looked up as it is, not lowered, so an uppercase letter
                        // fails here.
                        if (romans.IndexOf(s[i]) == -1)
                            return false;
                    }
                    return true;
                case InputMaskType.RomanOrNumbersOnly:
                    if (s.Length == 0)
                        return false;
                    for (int ii = 0; ii < s.Length; ++ii)
                    {
                        if ((romans.IndexOf(s[ii]) == -1) && (digits.IndexOf(s[ii]) == -1))
                        {
                            return false;
                        }
                    }
                    return true;
                case InputMaskType.MaskedType:
                    bool rtnBool = true;
                    // Walks the template. A slot past the end of s is allowed only if it is
                    // optional. A present slot must match its pattern, or, if optional, hold a
                    // space or the placeholder. A literal present in s must equal the template.
                    // With placeholder '_' and mask "(000)", "(12" fails because required slot 3
                    // is missing. Characters of s beyond the template length are not checked.
                    for (int i=0; rtnBool && (i < m_format.Length); i++) 
                    {
                        if (m_format[i] == m_inpChar) 
                        {
                            if (i >= s.Length)
                                rtnBool = ((string) RegExps[InputMask[(int) m_posNdx[i]]]).IndexOf(' ') != -1; 
                            else 
                            {
                                rtnBool = IsValidChar(s[i], (int) m_posNdx[i]);
                                if (!rtnBool)
                                    rtnBool |= (((string) RegExps[InputMask[(int) m_posNdx[i]]]).IndexOf(' ') != -1) && ((s[i] == ' ') || (s[i] == m_inpChar));
                            }
                        } 
                        else if (i < s.Length) 
                            rtnBool = (s[i] == m_format[i]);
                    }
                    return rtnBool;
            }
            return false;
        }
        /// <summary>
        /// Maps each mask character to a one-character pattern. A space inside the character class
        /// marks the slot as optional, which is how the slot counts and the optional-slot checks
        /// tell slots apart. The MASK_KEY entry lists every mask character and serves IsMaskChar,
        /// so any other character, '@' included, is a literal.
        /// </summary>
        private Hashtable RegExps 
        {
            get {
                if (m_regexps == null) {
                    m_regexps = new Hashtable();
                    m_regexps.Add('0', "[0-9]");
                    m_regexps.Add('9', "[0-9 ]");
                    m_regexps.Add('L', "[a-z]");
                    m_regexps.Add('l', "[a-z ]");
                    m_regexps.Add('U', "[A-Z]");
                    m_regexps.Add('u', "[A-Z ]");
                    m_regexps.Add('A', "[a-zA-Z]");
                    m_regexps.Add('a', "[a-zA-Z ]");
                    m_regexps.Add('D', "[a-zA-Z0-9]");
                    m_regexps.Add('d', "[a-zA-Z0-9 ]");
                    m_regexps.Add('C', ".");
                    m_regexps.Add(MASK_KEY, "[09LlUuAaDdC]");
                }
                return m_regexps;
            }
        }
        #endregion
        #region Protected Methods
        /// <summary>
        /// Focuses the box, then snaps the selection onto an input slot through Reset. It is
        /// declared without override, so a call through a base-typed reference reaches the base
        /// method and skips Reset.
        /// </summary>
        public bool Focus() 
        {
            bool rtnBool= base.Focus();
            Reset();
            return rtnBool;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// In mask mode, moves a caret sitting at the end or on a literal onto a slot, and gives
        /// the selection at least one character. At the end the caret jumps to the first slot. On a
        /// literal it moves to the next slot, or to the previous one if none follows. A longer
        /// selection that ends on a literal is stretched to the next slot. The resulting start
        /// becomes the Shift anchor m_caret.
        /// </summary>
        private void Reset() 
        {
            if (StdInputMask != InputMaskType.MaskedType) return;
            int oldStart = base.SelectionStart;
            int orig=oldStart;
            int oldLength = base.SelectionLength;
            // The end test comes first, so m_format is not indexed at MaxLength, one past its last
            // position.
            if (oldStart == base.MaxLength || m_format[oldStart] != m_inpChar) 
            {
                if (oldStart == base.MaxLength) 
                {
                    for (int i = 0;  i < base.MaxLength; i++) 
                    {
                        if (m_format[i] == m_inpChar) 
                        {
                            base.SelectionStart = i;
                            base.SelectionLength = 1;
                            return;
                        }
                    }
                }
                // Next returns its argument when no slot follows, and that is the signal to look
                // backwards instead.
                if (Next(oldStart) == oldStart)
                    oldStart = Prev(oldStart);
                else
                    oldStart = Next(oldStart);
                base.SelectionStart = oldStart;
            }
            if (oldLength < 1) 
                base.SelectionLength = 1;
            else
            {
                if (m_format[orig + oldLength - 1] != m_inpChar) 
                {
                    oldLength = oldLength + Next(oldStart + oldLength) - (oldStart + oldLength);           
                    base.SelectionLength = oldLength;
                }
            }
            m_caret = oldStart;
        }
        protected override void OnKeyDown(KeyEventArgs e) 
        {
            // Navigation, delete and paste keys are handled here. The result is kept in keyHandled
            // so that OnKeyPress skips the character event that follows the same key.
            if (m_maskType == InputMaskType.MaskedType) 
                e.Handled = keyHandled = ProcCmdKey(e.KeyData);
            base.OnKeyDown(e);
        }
        //This procedure will be used to handle all of the later keystrokes
        private bool ProcCmdKey(Keys keyData) 
        {
            int curStart = base.SelectionStart;
            int curLength = base.SelectionLength;
            int curEnd = curStart + base.SelectionLength - 1;
            string basicText = base.Text;
            // A selection starting on a literal is treated as the first slot with length 1. Only
            // these local values change, not the control's selection.
            if (m_format[curStart] != m_inpChar)
            {
                curStart = this.Next(-1);
                curLength = 1;
            } 
                switch (keyData) 
                {
                    case Keys.Left : case Keys.Up : 
                    {
                        // Moves to the previous slot and selects it. At the first slot the
                        // selection stays, but m_caret is still set to the current slot.
                        int prevPos = Prev(curStart);
                        if (prevPos != curStart) 
                        {
                            base.SelectionStart = prevPos;
                            base.SelectionLength = 1;
                        }
                        m_caret = prevPos;
                        return true;
                    }
                    case Keys.Left | Keys.Shift : case Keys.Up | Keys.Shift : 
                    {
                        // The selection grows leftwards while its start is left of the anchor, or
                        // while it is a single slot at the anchor; otherwise it shrinks from the
                        // right. With slots at 1, 2 and 3 and anchor 3, a one-character selection
                        // at 3 becomes start 2, length 2.
                        if (curStart <  m_caret || (curStart ==  m_caret && curLength <= 1)) {
                            int prevPos = Prev(curStart);
                            base.SelectionStart = base.SelectionStart - (curStart - prevPos);
                            base.SelectionLength = curLength + (curStart - prevPos);
                        } else {
                            // Shrinks by the distance from the selected end to the previous slot,
                            // so any literals between them leave the selection as well.
                            base.SelectionLength = curLength - (curEnd - Prev(curEnd));
                        }
                        return true;
                    }
                    case Keys.Right : case Keys.Down : 
                    {
                        int nextPos = Next(curStart) ;
                        if (nextPos != curStart) 
                        {
                            base.SelectionStart = nextPos;
                            base.SelectionLength = 1;
                        }
                        m_caret = nextPos;
                        return true;
                    }
                    case Keys.Right | Keys.Shift : case Keys.Down | Keys.Shift : 
                    {
                        // Mirrors Shift+Left. A selection starting left of the anchor loses its
                        // left part up to the next slot; one starting at the anchor grows
                        // rightwards to the next slot.
                        if (curStart <  m_caret) 
                        {
                            int nextPos = Next(curStart);
                            base.SelectionStart = base.SelectionStart + (nextPos - curStart);
                            base.SelectionLength = curLength - (nextPos - curStart);
                        } 
                        else if (curStart ==  m_caret) 
                        {
                            int nextPos = Next(curEnd);
                            base.SelectionLength = curLength + (nextPos - curEnd);
                        }
                        return true;
                    }
                    case Keys.Delete :
                    {
                        // Selected positions are overwritten by the template's characters at the
                        // same positions, which blanks slots to the placeholder and restores
                        // literals. With template "(___)" and text "(123)", selecting 2 characters
                        // from position 1 gives "(__3)".
                        base.Text = basicText.Substring(0, curStart) + m_format.Substring(curStart, curLength) + basicText.Substring(curStart + curLength);
                        base.SelectionStart = curStart;
                        base.SelectionLength = 1;
                        m_caret = curStart;
                        return true;
                    }
                    case Keys.Home :
                    {
                        // Next(-1) is the first slot, because Next starts looking at the position
                        // after its argument.
                        base.SelectionStart = Next(-1);
                        base.SelectionLength = 1;
                        m_caret = base.SelectionStart;
                        return true;
                    }
                    case Keys.Home | Keys.Shift : 
                    {
                        // A single slot at or before the anchor grows leftwards to the first slot.
                        // Otherwise the selection becomes everything from the first slot through
                        // the anchor.
                        if (curStart <= m_caret && curLength <= 1)
                        {
                            int homePos = Next(-1);
                            base.SelectionStart -= curStart - homePos;
                            base.SelectionLength = curLength + (curStart - homePos);
                        } 
                        else 
                        {
                            int homePos = Next(-1);
                            base.SelectionStart = homePos;
                            base.SelectionLength = m_caret - homePos + 1;
                        }
                        return true;
                    }
                    case Keys.End :
                    {
                        // Prev(MaxLength) is the last slot, because Prev starts looking just
                        // before its argument.
                        base.SelectionStart = Prev(base.MaxLength);
                        base.SelectionLength = 1;
                        m_caret = base.SelectionStart;
                        return true;
                    }
                    case Keys.End | Keys.Shift : 
                    {
                        // From left of the anchor, the selection becomes anchor through last slot;
                        // from the anchor, its end extends to the last slot.
                        if (curStart <  m_caret) 
                        {
                            int endPos = Prev(base.MaxLength);
                            base.SelectionStart = m_caret;
                            base.SelectionLength = endPos - m_caret + 1;
                        } 
                        else if (curStart ==  m_caret)
                        {
                            int endPos = Prev(base.MaxLength);
                            base.SelectionLength = curLength + (endPos - curEnd);
                        }
                        return true;
                    }
                    case Keys.Control| Keys.V : 
                    case Keys.Insert | Keys.Shift : 
                    {
                        IDataObject pastedData;
                        bool tmpBool;
                        try 
                        {
                            pastedData = Clipboard.GetDataObject();
                            if (pastedData.GetDataPresent(DataFormats.Text)) 
                            {
                                // The clipboard text replaces the selection. The result is shown
                                // only if it is exactly template length and passes IsValidString.
                                string pasteValue = basicText.Substring(0, curStart) + (string) pastedData.GetData(DataFormats.Text) + basicText.Substring(curStart + curLength);
                                if (pasteValue.Length == m_format.Length && IsValidString(pasteValue)) 
                                {
                                    base.Text = pasteValue;
                                } else if (m_errInvalid)
                                {
                                    // This exception is caught by the catch below, so the key
                                    // reports false instead of letting the exception propagate.
                                    throw new ApplicationException("Input String Does Not Match Input Mask");
                                }
                                tmpBool = true;
                            } 
                            else 
                            {
                                tmpBool = false;
                            }
                        } 
                        catch 
                        {
                            tmpBool = false;
                        }
                        return tmpBool;
                    }
                }
                // Any other key returns false, leaving the character to OnKeyPress.
                return false;
        }
        protected override void OnKeyPress(KeyPressEventArgs e) 
        {
            switch (m_maskType)
            {
                case InputMaskType.None :
                    base.OnKeyPress(e);
                    break;
                case InputMaskType.DigitsOnly :
                    // Setting e.Handled to true rejects the character. Control characters such as
                    // backspace pass through in these modes.
                    e.Handled = ((!Char.IsControl(e.KeyChar)) && (digits.IndexOf(e.KeyChar) == -1));
                    break;
                case InputMaskType.RomanOnly:
                    // Typed characters are lowered before the lookup, so uppercase letters are
                    // accepted.
                    e.Handled = ((!Char.IsControl(e.KeyChar)) && (romans.IndexOf(Char.ToLower(e.KeyChar)) == -1));
                    break;
                case InputMaskType.RomanOrNumbersOnly:
                    string digitsAndRomans = digits + romans;
                    e.Handled = ((!Char.IsControl(e.KeyChar)) && (digitsAndRomans.IndexOf(Char.ToLower(e.KeyChar)) == -1));
                    break;
                case InputMaskType.MaskedType :
                    // Consumes the flag set in OnKeyDown, so only the one character event after a
                    // handled key is skipped.
                    if (keyHandled) 
                    {
                        keyHandled = false;
                        break;
                    }
                    int curStart = base.SelectionStart;
                    int curLength = base.SelectionLength;
                    // Focused from code, the caret stands on a slot with nothing selected
                    if (curLength < 1)
                        curLength = 1;
                    // Backspace clears the slot before the caret and selects it. On the last
                    // position it first clears that position itself if it is filled; only when it
                    // already holds the placeholder does it clear the previous slot. With no slot
                    // before the caret the text is unchanged.
                    if (e.KeyChar == '\b') 
                    {
                        string curText = base.Text;
                        int prevPos = Prev(curStart);
                        if (prevPos != curStart)
                        {
                            if (curStart + 1 == MaxLength)
                            {
                                if (curText.Substring(curStart, 1) == m_inpChar.ToString())
                                {
                                    base.Text = curText.Substring(0, prevPos) + m_inpChar.ToString() + curText.Substring(prevPos + 1);
                                    base.SelectionStart = prevPos;
                                    base.SelectionLength = 1;
                                }
                                else
                                {
                                    base.Text = curText.Substring(0, curStart) + m_inpChar.ToString();
                                    base.SelectionStart = curStart;
                                    base.SelectionLength = 1;
                                }
                            }
                            else
                            {
                                base.Text = curText.Substring(0, prevPos) + m_inpChar.ToString() + curText.Substring(prevPos + 1);
                                base.SelectionStart = prevPos;
                                base.SelectionLength = 1;
                            }
                        }
                        m_caret = prevPos;
                        e.Handled = true;
                        break;
                    }
                    // Typing while the selection starts on a literal writes into the first slot
                    // instead.
                    if (m_format[curStart] != m_inpChar) 
                    {
                        curStart = Next(-1);
                        curLength = 1;
                    }
                    // m_posNdx turns the template position into the mask position whose pattern
                    // the key must match; a non-matching key is dropped.
                    if (IsValidChar(e.KeyChar, (int) m_posNdx[curStart])) 
                    {
                        string inpStr="";
                        inpStr = base.Text.Substring(0, curStart);
                        inpStr += e.KeyChar;
                        // The typed character goes into the first selected slot, and the rest of
                        // the selection is blanked from the template. With template "(___)", text
                        // "(12_)" and slot 3 selected, typing '3' gives "(123)". Next(3) finds no
                        // later slot, so the selection stays on slot 3.
                        if (curStart + curLength != base.MaxLength) 
                        {
                            inpStr += m_format.Substring(curStart + 1, curLength - 1);
                            inpStr += base.Text.Substring(curStart + curLength);
                        }
                        else
                            inpStr += m_format.Substring(curStart + 1);

                        base.Text = inpStr;
                        curStart = Next(curStart);
                        base.SelectionStart = curStart;
                        m_caret = curStart;
                        base.SelectionLength = 1;
                    }
                    // Handled is set on every path from here, so the base text box does not insert
                    // the character itself.
                    e.Handled = true;
                    break;
            }
        }
        /// <summary>
        /// Pastes clipboard text through the Value setter, which spreads raw characters over the
        /// slots. If that fails, it falls back to the Text setter, which takes only an already
        /// formatted string. Errors are forced on for the first attempt so that a mismatch throws
        /// and triggers the fallback, and the caller's setting is restored in finally.
        /// </summary>
        protected override void OnPaste(object sender, EventArgs e) 
        {
            try 
            {
                IDataObject pastedData = Clipboard.GetDataObject();
                if (pastedData.GetDataPresent(DataFormats.Text)) 
                {
                    string outStr = (string) pastedData.GetData(DataFormats.Text);
                    // For this one mask, dashes are removed and the last ten characters are kept,
                    // so "0-123-456-78-90" becomes "1234567890". A shorter string makes Substring
                    // throw, and the empty catch leaves the string as it was.
                    if (this.InputMask == "(000)000-00-00")
                    {
                        outStr = outStr.Replace("-", "");
                        try
                        {
                            outStr = outStr.Substring(outStr.Length - 10, 10);
                        }
                        catch
                        {
                        }
                    }
                    bool tmpBool = m_errInvalid;
                    m_errInvalid = true;
                    try 
                    {
                            Value = outStr;
                    } 
                    catch 
                    {
                        m_errInvalid = false;
                        Text = outStr;
                    } 
                    finally 
                    {
                        m_errInvalid = tmpBool;
                    }
                }
            } 
            catch 
            {
            }
        }
        #endregion
        #region Helper Functions
        /// <summary>
        /// pos is a mask position, as stored in m_posNdx, not a template position.
        /// </summary>
        private bool IsValidChar(char input, int pos) 
        {
            return Regex.IsMatch(input.ToString(), ((string) RegExps[InputMask[pos]]));
        }
        private bool IsMaskChar(char input) 
        {
            return Regex.IsMatch(input.ToString(), ((string) RegExps[MASK_KEY]));
        }
        bool keyHandled;
        /// <summary>
        /// Compiles InputMask into m_format and m_posNdx and counts required and optional slots. A
        /// backslash makes the next mask character a literal, using two mask positions for one
        /// template position. With the default space placeholder, mask "(000)000-00-00" gives a
        /// 14-character template with ten required slots and no optional ones.
        /// </summary>
        private void SetupMask() 
        {
            string curMask = InputMask;

            m_format = "";
            if (m_posNdx == null) 
            {
                m_posNdx = new Hashtable(); //Indexed by position in format, value is position in mask
            } 
            else 
            {
                //Indexed by position in format, value is position in mask
                m_posNdx.Clear();
            }

            int fPos = 0;
            m_reqdCnt = 0;
            m_optCnt= 0;
            for (int mPos = 0; mPos < curMask.Length; mPos++) 
            {
                if (IsMaskChar(curMask[mPos])) 
                {
                    m_posNdx.Add(fPos, mPos);
                    m_format += m_inpChar;
                    if (((string)RegExps[InputMask[mPos]]).IndexOf(' ') == -1)
                        m_reqdCnt++;
                    else
                        m_optCnt++;
                } 
                else if (curMask[mPos] == '\\') 
                {
                    mPos++;
                    m_format += curMask[mPos];
                } 
                else 
                {
                    m_format +=  curMask[mPos];
                }
                fPos++;
            }

        }
        /// <summary>
        /// Returns the nearest slot before startPos, or startPos itself when there is none.
        /// </summary>
        private int Prev(int startPos) 
        {
            int pos = startPos;
            int origPos = pos;

            while (pos > 0) 
            {
                pos = pos - 1;
                if (m_format[pos] == m_inpChar) 
                    return pos;
            }
            return origPos;
        }
        /// <summary>
        /// Returns the nearest slot after startPos within MaxLength, or startPos itself when there
        /// is none. So Next(-1) finds the first slot, or returns -1 for a template without slots.
        /// </summary>
        private int Next(int startPos) 
        {
            int pos = startPos ;
            int origPos = pos;
            while (pos < base.MaxLength - 1) 
            {
                pos = pos + 1;
                if (m_format[pos] == m_inpChar) 
                    return pos;
            }
            return origPos;
        }
        #endregion

        /// <summary>
        /// Turns a pattern string into a mode. The listed \w and \d patterns pick None or
        /// DigitsOnly, and only the \w+ and \d+ forms apply maxLength. Any other string is
        /// converted by MaskReader into mask characters, which become InputMask.
        /// </summary>
        public void CreateMask(string inputMask, int maxLength)
        {
            if (inputMask == @"\w+@\w+")
            {
                // Choosing None here also clears any earlier mask through the StdInputMask setter.
                StdInputMask = InputMaskType.None;
                return;
            }
            else if (inputMask == @"\w*")  // доменное имя
            {
                StdInputMask = InputMaskType.None;
                return;
            }
            else if (inputMask == @"\w+")
            {
                StdInputMask = InputMaskType.None;
                MaxLength = maxLength;
                return;
            }
            else if (inputMask == @"\d+")
            {
                // MaxLength is accepted here because the mode is no longer MaskedType when it is
                // set. The previous mask and template stay in place.
                StdInputMask = InputMaskType.DigitsOnly;
                MaxLength = maxLength;
                return;
            }
            else if (inputMask == @"\d*")
            {
                StdInputMask = InputMaskType.DigitsOnly;
                return;
            }
            else
            {
                // Set before switching to mask mode; the InputMask assignment below then replaces
                // it with the template length.
                MaxLength = maxLength;
                StdInputMask = InputMaskType.MaskedType;
                MaskReader rdr = new MaskReader(inputMask, maxLength);
                System.Text.StringBuilder s = new System.Text.StringBuilder(30);
                while (rdr.Read())
                {
                    s.Append(rdr.Peek());
                }
                InputMask = s.ToString();
            }
        }

    }
}
