/*
 * A decimal property stored as an integer string scaled by 10^Decimals; DecimalValue converts
 * between that and typed text without floating point.
 */
using System.Numerics;
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A decimal number: Value holds it scaled by 10^Decimals as an integer, DecimalValue as typed.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(FloatProperty), "Float")]
[JsonDerivedType(typeof(MoneyProperty), "Money")]
public class FloatProperty : NumericProperty
{
    public FloatProperty() => Type = PropertyType.Decimal;

    public int Decimals { get; set; } = 18;

    [JsonIgnore]
    public string DecimalValue
    {
        get
        {
            if (!BigInteger.TryParse(Value, out var raw))
                return Value;
            // Padding to Decimals + 1 digits keeps one integer digit: "5" with Decimals 2 becomes
            // "005", shown "0.05"; "100" shows "1".
            var digits = BigInteger.Abs(raw).ToString().PadLeft(Decimals + 1, '0');
            var text = Decimals == 0 ? digits : (digits[..^Decimals] + "." + digits[^Decimals..]).TrimEnd('0').TrimEnd('.');
            return raw.Sign < 0 ? "-" + text : text;
        }
        set
        {
            var text = value?.Trim() ?? string.Empty;
            var negative = text.StartsWith('-');
            var parts = text.TrimStart('-').Split('.', ',');
            var fraction = parts.Length > 1 ? parts[1] : string.Empty;
            // Extra fraction digits are cut, not rounded: "1.239" with Decimals 2 stores "123";
            // "1.5" pads to "150".
            fraction = fraction.Length > Decimals ? fraction[..Decimals] : fraction.PadRight(Decimals, '0');
            // Text that does not parse as a number is stored as typed.
            Value = BigInteger.TryParse(parts[0] + fraction, out var raw) ? (negative ? -raw : raw).ToString() : value;
        }
    }
}
