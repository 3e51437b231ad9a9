namespace Welrodex.App.Model;

/// <summary>A date and time; Value as typed in a datetime-local input.</summary>
public class TimestampProperty : NumericProperty
{
    public TimestampProperty() => Type = PropertyType.DateTime;

    /// <summary>Seconds since 1970 (UTC).</summary>
    public long GetSeconds() =>
        DateTimeOffset.TryParse(Value, out var time) ? time.ToUnixTimeSeconds()
        : long.TryParse(Value, out var seconds) ? seconds : 0;
}
