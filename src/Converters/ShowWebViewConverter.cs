/*
 * Combines two nullable booleans, readiness then visibility, into true only when both are
 * explicitly false; a null or true in either gives false, and ConvertBack throws.
 */
using System.Globalization;

namespace Gartetro.Native.Converters;

public class ShowWebViewConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        bool? isReady = (bool?)values[0];
        bool? visable = (bool?)values[1];

        return isReady == false && visable == false;

    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
