/*
 * Renders an audit's scope as a priced breakdown. In read-only mode it first shows the current
 * status and the history. It then shows the standard items with their summed cost, the add-ons and
 * a grand total. Every section reads the items through GetScope and prices each item by passing a
 * scope list to GetCost. In edit mode each add-on gets a checkbox: ticking it writes IsIncluded on
 * the item, and PriceChanged raises ScopeChange so the parent can react to the new prices.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.App.Model;
using Welrodex.Model.Helpers;
using Welrodex.Lib.Shared;
using Welrodex.Client.Lib.Services;

namespace Welrodex.Client.Lib.Shared;

public class AuditScope : ComponentBase
{
    [Parameter] public bool ReadOnly { get; set; }
    /// <summary>
    /// When this is null, or its Audit is null, BuildRenderTree renders nothing, and GetScope
    /// returns an empty list.
    /// </summary>
    [Parameter] public AuditAndAuditor Auditor { get; set; } = null;

    /// <summary>
    /// Each call builds a new list from the audit's scope, so callers that call it repeatedly get
    /// separate lists. A null Auditor gives an empty list, so the sums below come out as 0.
    /// </summary>
    private IList<AuditItem> GetScope()
    {
        var scope = Auditor?.Audit.GetScope();
        return scope?.ToList() ?? new List<AuditItem>();
    }

    [Parameter] public EventCallback ScopeChange { get; set; }

    /// <summary>
    /// Wired to the checkbox's StateChanged. It only forwards to ScopeChange and passes no value,
    /// so the parent must read the changed state itself.
    /// </summary>
    private async Task PriceChanged()
    {
        
        await ScopeChange.InvokeAsync();
    }


    [Inject] NavigationManager NavigationManager { get; set; }

    /// <summary>
    /// The sequence numbers passed to the builder are fixed per call site and repeat on every loop
    /// pass, which Blazor's diffing uses to match rendered output between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Auditor?.Audit == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "auditscope");

        if (ReadOnly)
        {
            // Takes the Stage of the latest history entry that has one. If the history is empty,
            // or no entry has a stage, MaxBy yields null and the ?? falls back to
            // default(AuditStage).
            var stage = Auditor.Audit.History
                .Where(x => x.Stage.HasValue)
                .MaxBy(x => x.Time)?.Stage
                .GetValueOrDefault() ?? default(AuditStage);

            // current status
            builder.OpenElement(2, "div");
            // The stage name, lower-cased, becomes a CSS class. For example, a stage named
            // InProgress gives "row inprogress inprogress".
            builder.AddAttribute(3, "class", "row inprogress " + stage.ToString().ToLower());
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col col-8");
            builder.AddMarkupContent(6, "\r\n\t\t\t\tStatus: ");
            builder.AddContent(7, EnumExtensions.GetEnumDescription(stage));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n\t\t\t");
            builder.AddMarkupContent(9, "<div class=\"col col-4\"><span class=\"auditwaitspinner\"></span></div>");
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n\t\t");

            // history
            builder.AddMarkupContent(11, "<h2>History</h2>\r\n\t\t");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "row historyrow");
            // Entries are shown oldest first. Each entry renders a stage heading only if it has
            // one, a comment only if it is not blank, and its time always.
            foreach (var historyItem in Auditor.Audit.History.OrderBy(x => x.Time))
            {
                if (historyItem.Stage.HasValue)
                {
                    builder.OpenElement(14, "div");
                    builder.AddAttribute(15, "class", "col-12");
                    builder.OpenElement(16, "h4");
                    builder.AddContent(17, EnumExtensions.GetEnumDescription(historyItem.Stage.Value));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(historyItem.Comment))
                {
                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "col col-12");
                    builder.AddContent(20, historyItem.Comment);
                    builder.CloseElement();
                }
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "col col-12 underling");
                builder.AddContent(23, historyItem.Time);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // standard items
        builder.AddMarkupContent(24, "<h2>Audit breakdown</h2>\r\n\t");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "row");
        builder.AddMarkupContent(27, "<div class=\"col col-7\"><h3>Smart-contract audit</h3></div>\r\n\t\t<div class=\"col col-2\"></div>\r\n\t\t");
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "col col-3 price");
        builder.AddContent(30, "$");
        // Only standard items with a positive Quantity count here. The format "# ##0.##" puts a
        // literal space between thousands and hundreds and drops trailing zero decimals, so 1234.5
        // shows as "1 234.5".
        var standardTotal = GetScope()
            .Where(x => x.IsStandard && x.Quantity > 0)
            .Sum(x => x.GetCost(GetScope()));
        builder.AddContent(31, standardTotal.ToString("# ##0.##"));
        builder.CloseElement();
        builder.CloseElement();

        // Uses the same filter as the standard total above, so the listed rows match what was
        // summed.
        foreach (var standardItem in GetScope().Where(x => x.IsStandard && x.Quantity > 0))
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "row detailrow");
            builder.AddMarkupContent(34, "<div class=\"col col-1\"></div>\r\n\t\t\t");
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "col col-6");
            builder.AddContent(37, standardItem.Name);
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n\t\t\t");
            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "col col-2 quantity");
            builder.AddContent(41, standardItem.Quantity);
            builder.CloseElement();
            builder.AddMarkupContent(42, "\r\n\t\t\t<div class=\"col col-3\"></div>");
            builder.CloseElement();
        }

        // add-ons
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "row addonsrow");
        builder.AddMarkupContent(45, "<div class=\"col col-12\"><h3>Add-ons</h3></div>");
        // In edit mode every non-standard item is listed, so it can be switched on. In read-only
        // mode only those with a positive Quantity are listed.
        foreach (var item in GetScope().Where(x => !x.IsStandard && (!ReadOnly || x.Quantity > 0)))
        {
            // Called with the extra argument 1. The result is shown as the per-item figure in the
            // quantity column, or as "FREE" when it is not above zero.
            decimal unitPrice = item.GetCost(GetScope(), 1);
            if (ReadOnly)
            {
                builder.AddMarkupContent(46, "<div class=\"col col-1\"></div>");
            }
            else
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "col col-1");
                builder.OpenComponent<Checkbox>(49);
                builder.AddAttribute(50, "Small", true);
                builder.AddAttribute(51, "Disabled", item.IsMandatory || ReadOnly);
                // StateChanged and IsCheckedChanged are separate callbacks: the second stores the
                // new value on the item, and the first notifies the parent through PriceChanged.
                builder.AddAttribute(52, "StateChanged", EventCallback.Factory.Create(this, PriceChanged));
                builder.AddAttribute(53, "IsChecked", item.IsIncluded);
                // The lambda captures this loop iteration's item, so each checkbox updates its own
                // item.
                builder.AddAttribute(54, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => { item.IsIncluded = value; }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "col col-6");
            builder.OpenElement(57, "span");
            builder.AddContent(58, item.Name);
            builder.CloseElement();
            if (item.IsRecommended)
            {
                builder.AddMarkupContent(59, "<span>&nbsp;</span>\r\n\t\t\t\t\t");
                builder.AddMarkupContent(60, "<span class=\"recommendedbadge\">recommended</span>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n\t\t\t");
            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "col col-2 quantity");
            builder.AddContent(64, unitPrice > 0 ? $"${unitPrice:# ##0.##}" : "FREE");
            builder.CloseElement();
            builder.AddMarkupContent(65, "\r\n\t\t\t");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "col col-3 price");
            builder.AddContent(68, "$");
            // The row price is computed from a fresh scope list, separately from unitPrice above.
            builder.AddContent(69, item.GetCost(GetScope()).ToString("# ##0.##"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(70, "\r\n\t");

        // grand total
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "row totalrow");
        builder.AddMarkupContent(73, "<div class=\"col col-7\"><h3>Grand total</h3></div>\r\n\t\t<div class=\"col col-2\"></div>\r\n\t\t");
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "col col-3 price");
        builder.AddContent(76, "$");
        // Unlike the standard total, this sums every item in the scope with no IsStandard or
        // Quantity filter. Items the breakdown hides therefore still add whatever GetCost returns
        // for them.
        var grandTotal = GetScope().Sum(x => x.GetCost(GetScope()));
        builder.AddContent(77, grandTotal.ToString("# ##0.##"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }
}
