/*
 * Represents a money amount held twice, as a float val and as separate rub and cop integers, with
 * DELIM as the decimal point for parsing and for ToString(). Setting Value re-derives rub and cop
 * by formatting and reparsing, and CommissionUp adds a percentage fee bounded by optional limits.
 */
using System;
using System.Globalization;

namespace IXTADOR.Core
{
    public class Money: System.ICloneable
    {
        /// <summary>
        /// The constructors and the Value setter keep val in step with rub and cop, but the Rub and
        /// Cop setters do not.
        /// </summary>
        private float val;
        private int rub;
        private int cop;
        public static readonly char DELIM = '.';

        public Money(int rub, int cop)
        {
            this.rub = rub;
            this.cop = cop;
            // Example: Money(12, 5) gives 12.05.
            val = rub + cop / 100f;
        }
        public Money()
        {
            this.rub = 0;
            this.cop = 0;
            this.val = 0f;
        }

        /// <summary>
        /// The fraction is read as a whole number of kopecks, so it needs two digits: "3.50" gives
        /// 3 rub 50 cop, but "3.5" gives 3 rub 5 cop. A leading minus is carried to cop, so "-3.25"
        /// gives -3 and -25.
        /// </summary>
        public static Money Parse(string s)
        {
            int p1 = 0, p2 = 0;
            if (s == null || s == string.Empty) throw new ArgumentException("Money argument can not me empty or null");
            if (s.IndexOf(DELIM) != -1)
            {
                string[] array = s.Split(DELIM);
                p1 = int.Parse(array[0]);
                p2 = int.Parse(array[1]);
                if (array[0].StartsWith("-")) p2 = -p2;
            }
            else p1 = int.Parse(s);
            return new Money(p1, p2);

        }

        public Money CommissionUp(float cms, Money maxAmount, Money minAmount)
        {
            Money result = new Money();
            if (this.val == 0) return result;
            // Example: 1000 at 2% gives 1020, and a maxAmount of 15 caps it at 1015. The min check
            // runs last, so a minAmount of 30 still raises it to 1030.
            result.Value = (val + ((val * cms) / 100));
            if (maxAmount.val != 0 && (result.val - this.val) > maxAmount.val)
               result.Value = (this.val + maxAmount.val);
            if (minAmount.val != 0 && (result.val - this.val) < minAmount.val)
                result.Value = (this.val + minAmount.val);
            return result;
        }


        public int Rub
        {
            get
            {
                return this.rub;
            }
            set
            {
                rub = value;
            }
        }

        public int Cop
        {
            get
            {
                return this.cop;
            }
            set
            {
                cop = value;
            }
        }

        public float Value
        {
            get
            {
                return val;
            }
            set 
            {
                val = value;
                // Round trip through two-decimal text: 7.256 becomes "7.26", giving rub 7 and cop
                // 26, while val itself stays unrounded.
                string s = this.ToString();
                Money m = Money.Parse(s);
                rub = m.rub;
                cop = m.cop;
            }
        }

        public static NumberFormatInfo MoneyFormatInfo
        {
            get
            {
                NumberFormatInfo numberInfo = new NumberFormatInfo();
                numberInfo.NumberDecimalDigits = 2; // количество знаков после запятой
                numberInfo.NumberDecimalSeparator = DELIM.ToString(); // разделитель целой и дробной частей числа
                numberInfo.NumberGroupSeparator = ""; // разделитель групп целой части числа
                numberInfo.NumberGroupSizes = new int[1] { 0 };
                return numberInfo;
            }
        }

        public static Money MinValue
        {
            get
            {
                return new Money(int.MinValue, 0);
            }
        }

        public override string ToString()
        {
            return val.ToString("n", MoneyFormatInfo);
        }

        public string ToString(string format)
        {
            if (format == "full")
            {
                string result = rub.ToString() + " руб. ";
                if (cop != 0)
                    result += cop.ToString() +" коп.";
                return result;
            }
            // Other formats use the current culture, unlike ToString(), which always uses DELIM.
            return val.ToString(format, NumberFormatInfo.CurrentInfo);

        }

        #region ICloneable Members

        public object Clone()
        {
            // Built from rub and cop, so the copy's value is recomputed from them.
            return new Money(this.rub, this.cop);
        }

        #endregion

    }
}
