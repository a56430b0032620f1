using System.Globalization;

namespace EldeLio.Converter
{
    /// <summary>
    /// Shows an account's active flag as text; a null flag counts as inactive.
    /// </summary>
    public class BoolToActiveTextConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? "Active" : "Inactive";
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
