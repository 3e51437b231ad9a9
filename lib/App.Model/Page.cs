using Welrodex.Model.Helpers;

namespace Welrodex.App.Model;

/// <summary>A dapp page: a layout of widgets plus the parameters initialised when it opens.</summary>
public class Page : RepeaterLayoutItemBase
{
    /// <summary>Editable title; also the key other items link the page by.</summary>
    public string Title { get; set; }

    /// <summary>Route segment: dapp/{group.Url}/{Url}.</summary>
    public string Url => Title == null ? null : MemberHelper.GetUrl(Title);

    /// <summary>Name of the layout template; also the name of its picture in the assets.</summary>
    public string LayoutType { get; set; }

    public List<PageProperty> PropertyInitialization { get; set; } = new();

    public IEnumerable<WidgetLayoutItem> GetWidgets() => GetWidgets(this);

    private static IEnumerable<WidgetLayoutItem> GetWidgets(RepeaterLayoutItemBase container) =>
        container.Children.SelectMany(x => x switch
        {
            WidgetLayoutItem widget => new[] { widget },
            RepeaterLayoutItemBase repeater => GetWidgets(repeater),
            _ => Enumerable.Empty<WidgetLayoutItem>()
        });

    /// <summary>
    /// Adds the item id parameter "{workflow url}__id" of every workflow and the chain selector's "island" when missing
    /// (the widgets and DappHost read them back, from the query string or the session), and links the workflow
    /// properties to their workflows.
    /// </summary>
    public void EnsureProperties(IEnumerable<Workflow> workflows)
    {
        foreach (var name in workflows.Select(x => $"{x.Url}__id").Append("island"))
        {
            if (!PropertyInitialization.Any(x => x.Name == name))
                PropertyInitialization.Add(new PageProperty { Name = name, Type = PagePropertyType.Querystring });
        }

        foreach (var property in PropertyInitialization.Where(x => x.Workflow == null && x.WorkflowUrl != null))
            property.Workflow = workflows.FirstOrDefault(x => x.Url == property.WorkflowUrl);
    }
}
