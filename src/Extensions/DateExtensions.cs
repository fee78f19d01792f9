/*
 * Formats DateTimeOffset values as year-month-day, a literal T, 24-hour time with seconds, then
 * the offset such as +01:00, always with en-US culture. It also gives the current Unix time in
 * milliseconds.
 */
using System.Globalization;

namespace Gartetro.Native.Extensions;

public static class DateExtensions
{
    private static readonly CultureInfo _culture = new CultureInfo("en-US");

    public static string ToUnifiedString(this DateTimeOffset dateTimeOffset)
    {
        return ToUnifiedStringPrivate(dateTimeOffset);
    }

    public static string ToUnifiedStringPrivate(this DateTimeOffset dateTimeOffset)
    {
        try
        {
            // The escaped colons are written literally rather than as a culture's time separator.
            return dateTimeOffset.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz", _culture);
        }
        catch (Exception)
        {
            // If formatting throws, the current UTC time is returned instead, so the offset reads
            // +00:00.
            return DateTimeOffset.UtcNow.ToString("yyyy-MM-ddTHH\\:mm\\:sszzz", _culture);
        }
    }

    public static long GetCurrentMilliseconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
