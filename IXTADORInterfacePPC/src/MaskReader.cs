using System;
using System.Text;

namespace IXTADOR.Interface.PPC
{

    //<summary>
    //Класс, осуществляющий чтение строки-маски ввода.
    //</summary>
    public class MaskReader
    {
        //Символ, обозначающий конец ввода.
        public const char EmptyChar = '\n';
        //Символ '\' соответствует сопровождению корректировочным символом.
        public const char CONTROL = '\\';
        //Символ 'd' соответствует цифре.
        public const char DIGIT = 'd';
        //Символ 'w' соответствует любому символу.
        public const char ANY = 'w';
        //Символ начала повторяющегося блока лексем
        public const char START_LEX = '{';
        //Символ конца повторяющегося блока лексем
        public const char END_LEX = '}';
        //Символ '*' соответствует любому колличеству.
        public const char ANY_COUNT = '*';
        //Символ '+' соответствует фиксированному колличеству,
        public const char FIXED_COUNT = '+';

        //Выходной символ, означающий цифру.
        public const char OUT_DIGIT_ONLY = '0';
        //Выходной символ, означающий любой символ.
        public const char OUT_ANY_CHAR = 'C';

        //Строка-маска.
        private String mask;
        //Длина строки-маски.
        private Int32 maskLength;

        //Конструктор строки
        private StringBuilder builder;

        //Колличество символов,подразумеваемое по умолчанию при объявлении
        //фиксированного колличества символов.
        private int fixedLength = 1;

        // Текст сообщения об ошибке
        private readonly String ERR = "Invalid input mask";

        //Позиция в строке-маске.
        private Int32 i = -1;

        /// <summary>
        /// Создаёт объект заданной строкой-маской.
        /// </summary>
        /// <param name="mask"></param>
        public MaskReader(String mask)
        {
            // Null is rejected; an empty mask is accepted and its first Read returns false.
            if (mask == null)
                throw new ArgumentNullException("");
            this.mask = mask;
            this.maskLength = mask.Length;
        }

        /// <summary>
        /// Создаёт объект заданной строкой-маской и длиной фиксированного блока
        /// по умолчангию.
        /// </summary>
        /// <param name="mask">Строка-маска</param>
        /// <param name="fixedLength">Длина фиксированного блока lексем</param>
        public MaskReader(String mask, int fixedLength)
            : this(mask)
        {
            this.fixedLength = fixedLength;
        }

        /// <summary>
        /// Читает следующий входной символ.
        /// Выходной символ сохраняется в поле builder;
        /// </summary>
        /// <returns>
        /// False, если достигнут конец строки, 
        /// иначе True.
        /// </returns>
        public virtual bool Read()
        {
            // A new builder per call: Peek returns only the output of the latest Read. Calling
            // Peek before any Read dereferences a null builder.
            builder = new StringBuilder(10);
            char c = this.ReadNextChar();

            // Examples: "+7\d{3}" yields "+", "7", "000" over three reads; "\w*" yields an empty
            // string; "\d+" yields "0" with the default fixed length of 1.
            switch (c)
            {
                // EmptyChar is '\n', so a newline inside the mask also ends reading, exactly like
                // the end of the string.
                case EmptyChar:
                    return false;
                case CONTROL:
                    char cntrl_c = this.ReadNextChar();
                    char type;
                    switch (cntrl_c)
                    {
                        case DIGIT:
                            type = OUT_DIGIT_ONLY;
                            break;
                        case ANY:
                            type = OUT_ANY_CHAR;
                            break;
                        // An escaped backslash still needs a count suffix: "\\{2}" yields two
                        // backslashes, and "\\" alone throws.
                        case CONTROL:
                            type = CONTROL;
                            break;
                        default:
                            throw new MaskException(
                                this.ERR + " [" + this.mask + "](" + this.i.ToString() + ")");
                    }

                    char cntrl_c2 = this.ReadNextChar();
                    switch (cntrl_c2)
                    {
                        // '*' appends nothing; Read still returns true with an empty Peek.
                        case ANY_COUNT://Любое колличество блоков
                            break;
                        case START_LEX://Конкретное колличество блоков
                            bool iter = true;
                            String counter = String.Empty;
                            while (iter)
                            {
                                char cntr_c = this.ReadNextChar();
                                if (cntr_c == END_LEX)
                                    iter = false;
                                else if (cntr_c == EmptyChar)
                                    throw new MaskException(
                                        this.ERR + " [" + this.mask + "](" + this.i.ToString() + ")");
                                else
                                    counter += cntr_c;
                            }
                            int count = 0;
                            try
                            {
                                // An empty count "{}" throws FormatException, rethrown as
                                // MaskException; an overflowing count throws OverflowException,
                                // which is not caught here. A negative count such as "{-2}"
                                // produces no output.
                                count = Int32.Parse(counter);
                            }
                            catch (FormatException ex)
                            {
                                throw new MaskException(
                                    this.ERR + " [" + this.mask + "](" + this.i.ToString() + ")" + "\n" +
                                    ex.Message);
                            }
                            for (int j = 0; j < count; j++)
                                builder.Append(type);
                            break;
                        case FIXED_COUNT://Фиксированное колличество блоков
                            // A fixed length of -1 appends nothing; any other negative value gives
                            // the same result through the loop.
                            if (this.fixedLength == -1)
                                break;
                            //Добавляем фиксированнное колличество блоков
                            for (int j = 0; j < this.fixedLength; j++)
                                builder.Append(type);
                            break;
                        default:
                            throw new MaskException(
                                this.ERR + " [" + this.mask + "](" + this.i.ToString() + ")");
                    }
                    break;
                default:
                    builder.Append(c);
                    return true;
            }
            return true;
        }

        public virtual String Peek()
        {
            return this.builder.ToString();
        }

        /// <summary>
        /// Выбирает следующий входной символ.
        /// По достижении конца маски возвращает EmptyChar
        /// </summary>
        /// <returns></returns>
        private char ReadNextChar()
        {
            // i starts at -1 and stops at the last index, so after the end every call returns
            // EmptyChar and error messages report the index of the last character read.
            if (i + 1 < this.maskLength)
            {
                i++;
                return this.mask[i];
            }
            return EmptyChar;
        }
    }

    /// <summary>
    /// Класс описывает исключительную ситуацию класса MaskReader.
    /// Пробрасывается при невозможности произвести дальнейший разбор входной строки
    /// </summary>
    public class MaskException : Exception
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="msg">Сообшение об ошибке формата маски</param>
        public MaskException(String msg)
            : base(msg) {}
    }
}
