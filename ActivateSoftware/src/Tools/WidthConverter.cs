/*
 * Value converter that widens a bound width by 10 units and narrows it back by 10 units when
 * converting back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ActivateSoftware.Tools
{
    public class WidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return this.GetDoubleValue(value, 0.0) + 10.0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return this.GetDoubleValue(value,10) - 10.0;
        }

        /// <summary>
        /// Null or unconvertible input falls back to the default. Convert turns null into 0 + 10 =
        /// 10, and ConvertBack turns null into 10 − 10 = 0. For example, 90 becomes 100 and
        /// converts back to 90.
        /// </summary>
        private double GetDoubleValue(object parameter, double defaultValue)
        {
            double result;

            if (parameter != null)
            {
                try
                {
                    // Uses System.Convert, which applies the current thread culture to strings;
                    // the converter's culture argument is not used.
                    result = System.Convert.ToDouble(parameter);
                }
                catch
                {
                    result = defaultValue;
                }
            }
            else
            {
                result = defaultValue;
            }

            return result;
        }
    }
}
