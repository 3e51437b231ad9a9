namespace Welrodex.App.Model.Services.Records;

/// <summary>A text result of a service call, or its error.</summary>
public class StringResponse
{
    public string Value { get; set; }
    public string Error { get; set; }
}
