/*
 * Maps an account's active flag to a display colour for a binding; converting a colour back into a
 * flag throws.
 */
using System.Globalization;

namespace EldeLio.Converter
{
    /// <summary>
    /// Green for an active account, red otherwise.
    /// </summary>
    public class BoolToActiveColorConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // Only a boxed true matches, so false, null or any other value gives red.
            return value is true ? Colors.Green : Colors.Red;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
