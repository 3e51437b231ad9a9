namespace Welrodex.App.Model;

/// <summary>Calls a url; "{name}" placeholders are replaced with page parameters.</summary>
public class WebHookTask : GroupTask
{
    public string Url { get; set; }
}
