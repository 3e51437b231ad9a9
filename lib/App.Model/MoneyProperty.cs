using System.Numerics;
using Welrodex.Model;

namespace Welrodex.App.Model;

/// <summary>An amount of the workflow's currency, or of the token at TokenAddress.</summary>
public class MoneyProperty : FloatProperty
{
    public MoneyProperty() => Type = PropertyType.Money;

    public MoneyProperty(Currency currency, WorkflowFeatures features) : this()
    {
        if (currency != null)
            Decimals = currency.Decimals;
    }

    /// <summary>The token paid with; none means the workflow's currency.</summary>
    public AddressProperty TokenAddress { get; set; }

    /// <summary>Keeps the amount while the currency's decimals change.</summary>
    public void UpdateCurrencyDecimals(int decimals)
    {
        var amount = DecimalValue;
        Decimals = decimals;
        DecimalValue = amount;
    }

    /// <summary>The total of the raw values.</summary>
    public static string Sum(IEnumerable<MoneyProperty> values) =>
        values.Aggregate(BigInteger.Zero, (sum, x) => sum + (BigInteger.TryParse(x?.Value, out var v) ? v : BigInteger.Zero)).ToString();
}
