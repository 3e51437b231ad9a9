/*
 * Shows a red asterisk when the property selected by the For expression carries RequiredAttribute,
 * and renders nothing otherwise. A missing For throws while rendering.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;

namespace Welrodex.Client.Lib.Shared;

/// <summary>
/// When placed first inside a div containing a form label, it generates a red asterisk next to that label to indicate that the form field is required.
/// </summary>
public class RequiredAsterisk<TValue> : ComponentBase
{
    [CascadingParameter] private EditContext CurrentEditContext { get; set; }
    [Parameter] public Expression<Func<TValue>>? For { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        if (For == null)
        {
            throw new InvalidOperationException($"{GetType()} requires a value for the {nameof(For)} parameter.");
        }
        // Only a body that accesses a property directly qualifies; fields or computed expressions
        // render nothing. Passing false means a RequiredAttribute declared only on a base property
        // override is not found.
        if ((For.Body as MemberExpression)?.Member is System.Reflection.PropertyInfo propertyInfo && propertyInfo.GetCustomAttributes(typeof(RequiredAttribute), false).Any())
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "style", "color:red");
            builder.AddContent(2, "*");
            builder.CloseElement();
        }
    }
}
