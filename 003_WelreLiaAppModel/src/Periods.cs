namespace WelreLia.AppModel;

/// <summary>Rentang periode agregat: hari ini, minggu, bulan, tahun.</summary>
public static class Periods
{
    /// <summary>Rentang <c>[from, to)</c> untuk periode yg dikenal; null untuk periode lain.</summary>
    public static (DateTime From, DateTime To)? Range(string period, DateTime now)
    {
        // The time of day is dropped, so every range starts at midnight and the end bound is
        // exclusive.
        var d = now.Date;
        switch (period)
        {
            case "today":
                return (d, d.AddDays(1));
            case "week":
                // This is a rolling seven days ending today, not a calendar week: on the 10th it
                // covers the 4th up to, but not including, the 11th.
                return (d.AddDays(-6), d.AddDays(1));
            case "month":
                return (new DateTime(d.Year, d.Month, 1), new DateTime(d.Year, d.Month, 1).AddMonths(1));
            case "year":
                return (new DateTime(d.Year, 1, 1), new DateTime(d.Year + 1, 1, 1));
            default:
                return null;
        }
    }
}
