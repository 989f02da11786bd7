namespace DRAVEVIO.MainApp
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    /// <summary>
    /// Converts negative numbers to TBD.
    /// </summary>
    [ValueConversion(typeof(int), typeof(string))]
    public class NegativeToTbdConverter : IValueConverter
    {
        /// <summary>
        /// Converts negative numbers to TBD.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // In fact it also converts null
            var number = value as int?;
            // Null and negative values both show as TBD, since a null int? fails the >= 0
            // comparison.
            return number >= 0 ? number.Value.ToString() : "TBD";
        }

        // Required by the interface; parses the text back to a number, or -1
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            if (s == null)
            {
                // -1 mirrors the negative value that Convert shows as TBD.
                return -1;
            }

            int number;
            if (int.TryParse(s, out number))
            {
                return number;
            }

            return -1;
        }
    }
}
