/*
 * Converts SVG attribute strings into GDI+ drawing values (floats, line caps, joins, fill modes,
 * alignment and string format flags), with defaults for values they do not recognise.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

namespace Valvavel.Core.Presentation.VectorGraphics.Text
{
    public static class StringUtil
    {
        /// <summary>
        /// Shared by every GetFloatValue call, which sets "." as the decimal separator each time,
        /// so parsing never depends on the current culture.
        /// </summary>
        private static readonly NumberFormatInfo format = new NumberFormatInfo();

        public static bool IsInArray(string[] arrayToLookIn,string strToFind)
        {
            foreach (string item in arrayToLookIn)
            {
                if (item == strToFind) return true;
            }

            return false;
        }

        /// <summary>
        /// Example: "2.5" gives 2.5f, while "abc", an empty string or null gives defaultValue.
        /// </summary>
        public static float GetFloatValue(this string stringValue, float defaultValue)
        {
            format.NumberDecimalSeparator = ".";

            float value;
            if (!float.TryParse(
                stringValue,
                NumberStyles.Any,
                format,
                out value)
                )
            {
                value = defaultValue;
            }

            return value;
        }

        public static LineCap GetLineCapValue(string stringValue, LineCap defaultValue)
        {
            // Matching ignores case, so "Round" gives LineCap.Round; any other value returns
            // defaultValue, and a null string throws.
            switch (stringValue.ToLower())
            {
                case "round":
                    return LineCap.Round;
                case "square":
                    return LineCap.Square;
                default:
                    return defaultValue;
            }
        }

        public static LineJoin GetLineJoinValue(string stringValue, LineJoin defaultValue)
        {
            switch (stringValue.ToLower())
            {
                case "round":
                    return LineJoin.Round;
                case "bevel":
                    return LineJoin.Bevel;
                default:
                    return defaultValue;
            }
        }

        public static FillMode GetFillRuleValue(string stringValue, FillMode fillMode)
        {
            FillMode rule;
            // "evenodd", in any case, gives Alternate; every other value gives Winding.
            if (stringValue.ToLower() == "evenodd")
                rule = FillMode.Alternate;
            else
                rule = FillMode.Winding;

            return rule;
        }

        /// <summary>
        /// Case-sensitive: "middle" gives Center, "end" gives Far, and anything else gives Near.
        /// </summary>
        public static StringAlignment GetTextAnchor(string stringValue)
        {
            StringAlignment alignment = StringAlignment.Near;
            if(stringValue=="middle")
                alignment = StringAlignment.Center;

            if (stringValue == "end")
                alignment = StringAlignment.Far;

            return alignment;
        }

        /// <summary>
        /// Returns DirectionRightToLeft only for "rtl"; any other value gives
        /// MeasureTrailingSpaces, and GetWritingMode below works the same way for "tb".
        /// </summary>
        public static StringFormatFlags GetDirection(string stringValue)
        {
            if (stringValue == "rtl") { return StringFormatFlags.DirectionRightToLeft; }
            else
            {
                return StringFormatFlags.MeasureTrailingSpaces;
            }
        }

        public static StringFormatFlags GetWritingMode(string stringValue)
        {
            if (stringValue == "tb") { return StringFormatFlags.DirectionVertical; }
            else
            {
                return StringFormatFlags.MeasureTrailingSpaces;
            }
        }
    }
}
