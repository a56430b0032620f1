using System.Globalization;

namespace EldeLio.Converter
{
    /// <summary>
    /// Highlights a flashing product (one updated today) with a gold colour.
    /// </summary>
    public class FlashConverter : IValueConverter
    {
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            return value is true ? Colors.Gold : Colors.Transparent;
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
