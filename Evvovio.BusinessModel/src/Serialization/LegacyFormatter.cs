/*
 * Formats dates, durations and amounts as German-style strings for legacy output.
 */
using System;
using System.Globalization;

namespace Evvovio.BusinessModel.Serialization;

public static class LegacyFormatter
{
    private static readonly CultureInfo DeCulture = new("de");
    private static readonly DateTime Vb6MinDate = new(1899, 12, 30);

    public static string Format(DateTime dateTime)
    {
        // from DateToString
        var format = "dd.MM.yyyy";

        // Both sentinel dates mean time only. Only the Seconds component is checked, so 08:30:00.5
        // prints as "08:30".
        if (dateTime.Date == DateTime.MinValue || dateTime.Date == Vb6MinDate)
        {
            format = dateTime.TimeOfDay.Seconds > 0 ? "HH:mm:ss" : "HH:mm";
        }
        else if (dateTime.TimeOfDay > TimeSpan.Zero)
        {
            format += dateTime.TimeOfDay.Seconds > 0 ? " HH:mm:ss" : " HH:mm";
        }

        return dateTime.ToString(format, DeCulture);
    }

    public static string Format(TimeSpan timeSpan)
    {
        // from TimeSpanToString
        var result = $"{(int)timeSpan.TotalHours:00}:{timeSpan.Minutes:00}";

        if (timeSpan.Seconds > 0)
        {
            result += $":{timeSpan.Seconds:00}";
        }

        return result;
    }

    /// <summary>
    /// Formatiert die <see cref="decimal"/> als String einer Zahl mit 2 Stellen im deutschen Zahlenformat.
    /// </summary>
    public static string Format(decimal number) => number.ToString("0.00", DeCulture);
}
