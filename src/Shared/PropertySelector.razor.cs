/*
 * Drop-down of the workflow's properties of type TProp, selected by name. It works as a two-way
 * binding: choosing an option resolves the name through Workflow.FindProperty and raises
 * PropertyChanged.
 */
#nullable enable
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared;

public class PropertySelector<TProp> : ComponentBase where TProp : Property
{
    private TProp? _property;

    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public TProp? Property { get => _property; set {
        // Two values with the same Name count as equal, so a parent writing back the value it just
        // received does not raise PropertyChanged again.
        if ((_property == null && value == null) || (_property?.Name == value?.Name))
            return;
        _property = value;
        PropertyChanged.InvokeAsync(_property);
    } }
    [Parameter] public Workflow? Workflow { get; set; }
    [Parameter] public EventCallback<TProp?> PropertyChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Workflow == null)
            return;

        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "value", Property?.Name);
        builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PropertyChangedHandler));
        // The placeholder option has no value attribute, so selecting it sends its display text,
        // such as "-- Amount --", to the handler.
        builder.OpenElement(3, "option");
        builder.AddContent(4, "-- ");
        builder.AddContent(5, Placeholder);
        builder.AddContent(6, " --");
        builder.CloseElement();
        foreach (var item in Workflow.Properties.OfType<TProp>())
        {
            builder.OpenElement(7, "option");
            builder.AddContent(8, item.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void PropertyChangedHandler(ChangeEventArgs e)
    {
        // The as-cast turns a match of another property type into null, which clears the
        // selection.
        Property = Workflow.FindProperty(e.Value as string) as TProp;
    }
}
