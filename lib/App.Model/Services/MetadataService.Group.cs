namespace Welrodex.App.Model.Services;

/// <summary>The page layouts and token templates offered by the dapp and token editors.</summary>
public partial class MetadataService
{
    /// <summary>Fresh page templates, each a row of widget columns; the first is the default of a new page.</summary>
    public IEnumerable<Page> GetDefaultLayouts()
    {
        yield return NewLayout("layout_1", 1);
        yield return NewLayout("layout_2", 2);
        yield return NewLayout("layout_3", 3);
    }

    private static Page NewLayout(string layoutType, int columns) => new()
    {
        Title = "New page",
        LayoutType = layoutType,
        Direction = LayoutItemDirection.Column,
        Children = Enumerable.Range(0, columns)
            .Select(_ => (LayoutItem)new WidgetRepeaterLayoutItem { Direction = LayoutItemDirection.Row })
            .ToList()
    };

    /// <summary>The token standards a chain offers, as (key, label).</summary>
    public IEnumerable<(string, string)> GetTokenInterfaces(Welrodex.Model.Blockchain chain)
    {
        if (chain == Welrodex.Model.Blockchain.NEAR)
            return new[] { ("nep141", "NEP-141 fungible token") };
        return new[] { ("erc20", "ERC-20 token") };
    }
}
