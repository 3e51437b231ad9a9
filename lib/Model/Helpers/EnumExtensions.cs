using System.ComponentModel;
using System.Reflection;

namespace Welrodex.Model.Helpers;

public static class EnumExtensions
{
    /// <summary>The value's [Description], or its name when it has none.</summary>
    public static string GetEnumDescription(this Enum value)
    {
        var field = value.GetType().GetField(value.ToString());
        return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
