/*
 * Renders a plain input bound to oninput, so every keystroke goes through InputText's value
 * handling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Welrodex.Lib.Shared;

/// <summary>An InputText that updates its value on every keystroke instead of on change.</summary>
public class LiveUpdateInputText : InputText
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "input");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "class", CssClass);
        builder.AddAttribute(3, "value", CurrentValueAsString);
        // Each input event writes CurrentValueAsString, which parses the text and notifies the
        // edit context as a change would.
        builder.AddAttribute(4, "oninput", EventCallback.Factory.CreateBinder<string>(this, v => CurrentValueAsString = v, CurrentValueAsString));
        builder.CloseElement();
    }
}
