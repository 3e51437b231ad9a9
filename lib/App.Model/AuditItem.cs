using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model;

/// <summary>
/// A priced line of an audit: a standard item (lines of code, or a percentage of the lines-of-code
/// price per unit) or an auditor's add-on (a fixed price or a percentage of the standard total).
/// </summary>
public class AuditItem
{
    [Required]
    public string Name { get; set; }

    public bool IsStandard { get; set; }

    /// <summary>The "Lines of code" item the percentages refer to.</summary>
    public bool IsLoc { get; set; }

    /// <summary>Price per unit.</summary>
    public decimal? Cost { get; set; }

    /// <summary>Price per unit as a percentage of the lines-of-code price (standard items).</summary>
    public decimal? LocPercentage { get; set; }

    /// <summary>Price as a percentage of the standard total (add-ons).</summary>
    public decimal? Percentage { get; set; }

    public int Quantity { get; set; }
    public bool IsMandatory { get; set; }
    public bool IsRecommended { get; set; }

    public bool IsIncluded
    {
        get => IsMandatory || Quantity > 0;
        set => Quantity = value ? Math.Max(Quantity, 1) : 0;
    }

    /// <summary>The price of this item within the scope; with a quantity given, the price of that many units.</summary>
    public decimal GetCost(IList<AuditItem> scope, int? quantity = null)
    {
        var units = quantity ?? (IsStandard ? Quantity : IsIncluded ? Math.Max(Quantity, 1) : 0);
        if (IsLoc)
            return (Cost ?? 0) * units;
        if (IsStandard)
        {
            var locCost = scope.Where(x => x.IsLoc).Sum(x => x.GetCost(scope));
            return (LocPercentage ?? 0) / 100 * locCost * units;
        }
        if (Cost.HasValue)
            return Cost.Value * units;
        var standardTotal = scope.Where(x => x.IsStandard).Sum(x => x.GetCost(scope));
        return (Percentage ?? 0) / 100 * standardTotal * units;
    }
}
