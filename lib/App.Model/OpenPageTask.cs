using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>Opens a page of the dapp, if the optional condition holds.</summary>
public class OpenPageTask : GroupTask
{
    private Page _page;

    /// <summary>Title of <see cref="Page"/>; persisted, the page is linked again on load.</summary>
    public string Title { get; set; }

    [JsonIgnore]
    public Page Page
    {
        get => _page;
        set
        {
            _page = value;
            Title = value?.Title;
        }
    }

    /// <summary>Optional condition over page parameters, e.g. "{flow__id} == '10'".</summary>
    public string Expression { get; set; }
}
