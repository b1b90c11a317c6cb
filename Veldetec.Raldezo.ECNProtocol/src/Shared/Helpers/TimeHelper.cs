namespace Veldetec.Shared.Helpers;

/// <summary>
/// Unix timestamps in seconds. Both directions use local time, so a value round-trips to the
/// second.
/// </summary>
public static class TimeHelper
{
    public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
    {
        return DateTimeOffset.FromUnixTimeSeconds(unixTimeStamp).LocalDateTime;
    }

    public static long DateTimeToUnixTimeStamp(DateTime dateTime)
    {
        return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds();
    }
}
