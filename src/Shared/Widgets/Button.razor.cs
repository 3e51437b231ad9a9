/*
 * Renders a form for the current workflow item, with one block per transition that can be taken
 * from the item's active state. Each block holds an editor for every transition parameter and for
 * every incoming or outgoing payment amount, followed by a button labelled with the transition.
 * Initialize fills the shared state: the active state, the filtered transition list and the names
 * returned by PageContext.ApplyParameters. BuildRenderTree reads that state and renders nothing
 * until Initialize has run. Editors write user input straight back into the property objects, and
 * the button passes its group transition to RunMethod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;
using Welrodex.Lib;
using Welrodex.Lib.Shared;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class Button : PageWidgetBase
{
    #region Parameters ----------------------------------------------------------------------------

    /// <summary>
    /// Injected service, used here only to get the currency sign shown next to money and payment
    /// inputs.
    /// </summary>
    [Inject] private NetworkService NetworkService { get; set; }

    #endregion

    #region State ---------------------------------------------------------------------------------

    /// <summary>
    /// Item passed to the most recent Initialize call.
    /// </summary>
    private WorkflowItem currentItem;
    /// <summary>
    /// Active state id of the item, or null when there is no item; transitions are filtered against
    /// it.
    /// </summary>
    private int? activeState;
    /// <summary>
    /// Stays null until Initialize runs, and BuildRenderTree checks for that null before rendering.
    /// </summary>
    private List<GroupTransition> availableTransitions;
    /// <summary>
    /// Property names returned by ApplyParameters; matching editors get the parameterHasValue
    /// class. Entries build up across Initialize calls because nothing here removes them.
    /// </summary>
    private HashSet<string> hiddenProperties = new();

    #endregion

    #region Life cycle ----------------------------------------------------------------------------

    /// <summary>
    /// The base initialization runs first, then the active state, transition list and parameter
    /// names are worked out in that order, because each step reads the one before it.
    /// </summary>
    protected override async Task Initialize(WorkflowItem item)
    {
        // Example for the filter below: with activeState 3, only transitions whose FromState.Id is
        // 3 are kept. With activeState null, transitions with no FromState are kept. Labels
        // Approve, Approve, Reject then give two entries, and the first Approve in source order
        // wins.
        await base.Initialize(item);
        currentItem = item;
        // If the item has none or just one state assigned it will always be displayed.
        activeState = currentItem == null ? null : LayoutItem.Workflow.GetActiveStatus(currentItem);
        // Just show the first transition of each label.
        availableTransitions =
            LayoutItem.GetGroupTransitions()
                .Where(x=>(x.Transition?.FromState==null && activeState==null) || x.Transition?.FromState?.Id==activeState)
                .GroupBy(x=>x.Label)
                .Select(x=>x.First()).ToList();
        // Apply variable parameters
        foreach (var groupTransition in availableTransitions)
        {
            // Each transition's parameters are applied in turn, and the names that come back are
            // merged into the set, where duplicates collapse.
            hiddenProperties.UnionWith(PageContext.ApplyParameters(LayoutItem.Workflow, groupTransition.Transition));
        }
        // Re-render view
        StateHasChanged();
    }

    #endregion

    #region Render --------------------------------------------------------------------------------

    /// <summary>
    /// Builds a row div holding, for each transition, the parameter editors, the payment editors
    /// and an action button.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Before Initialize has run there is nothing to show, so no markup is emitted.
        if (availableTransitions is null)
        {
            return;
        }
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row");
        foreach (var groupTransition in availableTransitions)
        {
            // Parameters.
            foreach (var parameter in groupTransition.Transition.Properties)
            {
                // A struct property is spread into its members below a full-width heading with the
                // struct name. Any other property is wrapped in a one-item list so the same loop
                // handles both cases.
                var structProperty = parameter as StructProperty;
                var structMembers = structProperty is not null ? structProperty.Members.ToList() : new List<Property>(new []{parameter});
                if (structProperty is not null)
                {
                    __builder.OpenElement(3, "div");
                    __builder.AddAttribute(4, "class", "col col-12");
                    __builder.OpenElement(6, "h2");
                    __builder.AddContent(8, structProperty.Name);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // Each member gets a col-4 label column and a col-8 editor column. Both columns
                // get parameterHasValue when the name is in hiddenProperties.
                foreach (var property in structMembers)
                {
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "col col-4 flowDetailsName " + (hiddenProperties.Contains(property.Name) ? "parameterHasValue" : string.Empty));
                    __builder.OpenElement(12, "b");
                    __builder.AddContent(14, property.Name);
                    __builder.AddContent(15, ":");
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "col col-8 " + (hiddenProperties.Contains(property.Name) ? "parameterHasValue" : string.Empty));
                    __builder.AddAttribute(19, "style", "position:relative");
                    // The editor is chosen by type checks in this order: enum, boolean, blob,
                    // float, then a generic input.
                    var enumParameter = property as EnumProperty;
                    if (enumParameter is not null)
                    {
                        // Show a dropdown.
                        __builder.OpenElement(21, "select");
                        // Options use their index as value, so the selected option is the one
                        // whose index equals IntValue. For example, EnumValues [Low, High] with
                        // IntValue 1 selects High. On change, the chosen index string goes to
                        // SetTypedValue.
                        __builder.AddAttribute(22, "value", enumParameter.IntValue.ToString());
                        __builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => property.SetTypedValue(e.Value)));
                        for (var i=0; i<enumParameter.EnumValues.Count; i++)
                        {
                            __builder.OpenElement(25, "option");
                            __builder.AddAttribute(26, "value", i);
                            __builder.AddContent(28, enumParameter.EnumValues[i]);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    else {
                        var boolProperty = property as BooleanProperty;
                        if (boolProperty is not null)
                        {
                            // Two-way binding through the Checkbox component: IsChecked shows
                            // BoolValue and IsCheckedChanged writes it back.
                            __builder.OpenComponent<Checkbox>(29);
                            __builder.AddAttribute(30, "IsChecked", boolProperty.BoolValue);
                            __builder.AddAttribute(31, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, b => boolProperty.BoolValue = b));
                            __builder.CloseComponent();
                        }
                        else
                        {
                            var blobProperty = property as BlobProperty;
                            if (blobProperty is not null)
                            {
                                __builder.OpenComponent<InputFile>(32);
                                // The chosen file is awaited through Upload together with this
                                // blob property.
                                __builder.AddAttribute(33, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, async e => await Upload(e, blobProperty)));
                                __builder.CloseComponent();
                                // A preview appears only once the property has a value. An Image
                                // shows as an img, a File shows as a link that displays its own
                                // URL, and other types show nothing more.
                                if (!string.IsNullOrEmpty(property.Value))
                                {
                                    switch (property.Type)
                                    {
                                        case PropertyType.Image:
                                            __builder.OpenElement(34, "img");
                                            __builder.AddAttribute(35, "class", "uploadImage");
                                            __builder.AddAttribute(36, "src", blobProperty.GetUrl());
                                            __builder.AddAttribute(37, "alt", "property image");
                                            __builder.CloseElement();
                                            break;
                                        case PropertyType.File:
                                            __builder.OpenElement(39, "span");
                                            __builder.AddContent(41, "File url: ");
                                            __builder.OpenElement(42, "a");
                                            __builder.AddAttribute(43, "href", blobProperty.GetUrl());
                                            __builder.AddContent(45, blobProperty.GetUrl());
                                            __builder.CloseElement();
                                            __builder.CloseElement();
                                            break;
                                    }
                                }
                            } else {
                                // Show an input.
                                var floatParameter = property as FloatProperty;
                                if (floatParameter is not null)
                                {
                                    __builder.OpenElement(46, "input");
                                    __builder.AddAttribute(47, "type", "text");
                                    __builder.AddAttribute(48, "id", groupTransition.Transition.Identifier);
                                    __builder.AddAttribute(49, "placeholder", property.Name);
                                    // The decimal is formatted for display, and the binder parses
                                    // input back into DecimalValue, using the current value as its
                                    // fallback.
                                    __builder.AddAttribute(50, "value", BindConverter.FormatValue(floatParameter.DecimalValue));
                                    __builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, value => floatParameter.DecimalValue = value, floatParameter.DecimalValue));
                                    // Marks value as updated by the onchange binder, so the
                                    // renderer keeps the browser's value and the property in step.
                                    __builder.SetUpdatesAttributeName("value");
                                    __builder.CloseElement();
                                    // A money-typed float also gets a currency sign after the
                                    // input.
                                    if (floatParameter is MoneyProperty)
                                    {
                                        __builder.OpenElement(53, "span");
                                        __builder.AddAttribute(54, "class", "moneySign");
                                        // The sign is inserted as raw markup rather than as
                                        // escaped text.
                                        __builder.AddContent(56, (MarkupString)NetworkService.GetPriceCharacter(LayoutItem.Workflow, PageContext.GetMetadata(LayoutItem.Workflow)));
                                        __builder.CloseElement();
                                    }
                                }
                                else
                                {
                                    __builder.OpenElement(57, "input");
                                    __builder.AddAttribute(58, "type", property.Type.ToInputType());
                                    // Extra attributes from CustomInputAttributes for the property
                                    // type are applied alongside the HTML type taken from
                                    // ToInputType.
                                    __builder.AddMultipleAttributes(59, CustomInputAttributes(property.Type));
                                    __builder.AddAttribute(60, "id", groupTransition.Transition.Identifier);
                                    __builder.AddAttribute(61, "placeholder", property.Name);
                                    __builder.AddAttribute(62, "value", BindConverter.FormatValue(property.Value));
                                    __builder.AddAttribute(63, "onchange", EventCallback.Factory.CreateBinder(this, value => property.Value = value, property.Value));
                                    __builder.SetUpdatesAttributeName("value");
                                    __builder.CloseElement();
                                }
                            }
                        }
                    }
                    // Closes the col-8 editor column that was opened for this member.
                    __builder.CloseElement();
                }
            }
            // Payments.
            foreach (var paymentValueProperty in groupTransition.Transition.Payment
                          .Where(x=>x.FundsOrigin==PaymentFundsOrigin.In || x.FundsOrigin==PaymentFundsOrigin.Out)
                          .Select(x => x.ValueProperty).Distinct())
            {
                __builder.OpenElement(65, "div");
                __builder.AddAttribute(66, "class", "col col-4 flowDetailsName " + (hiddenProperties.Contains(paymentValueProperty.Name) ? "parameterHasValue" : string.Empty));
                __builder.OpenElement(68, "b");
                __builder.AddAttribute(69, "class", "payment");
                __builder.AddContent(71, paymentValueProperty.Name);
                __builder.AddContent(72, ":");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(74, "div");
                __builder.AddAttribute(75, "class", "col col-8 " + (hiddenProperties.Contains(paymentValueProperty.Name) ? "parameterHasValue" : string.Empty));
                // When a transition parameter has the same name, its editor was already rendered
                // above, so this column stays empty and the value is not edited twice.
                if (groupTransition.Transition.Properties.All(p=>p.Name!=paymentValueProperty.Name))
                {
                    __builder.OpenElement(77, "input");
                    __builder.AddAttribute(78, "id", groupTransition.Transition.Identifier);
                    __builder.AddAttribute(79, "type", "text");
                    __builder.AddAttribute(80, "placeholder", paymentValueProperty.Name);
                    __builder.AddAttribute(81, "value", BindConverter.FormatValue(paymentValueProperty.DecimalValue));
                    __builder.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, value => paymentValueProperty.DecimalValue = value, paymentValueProperty.DecimalValue));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    __builder.OpenElement(85, "span");
                    __builder.AddAttribute(86, "class", "moneySign");
                    __builder.AddContent(88, (MarkupString)NetworkService?.GetPriceCharacter(LayoutItem.Workflow, PageContext.GetMetadata(LayoutItem.Workflow)));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            // Full-width action button. Its id is btn_ followed by the transition identifier, so
            // approve gives btn_approve.
            __builder.OpenElement(89, "div");
            __builder.AddAttribute(90, "class", "col col-12");
            __builder.OpenElement(92, "button");
            __builder.AddAttribute(93, "class", "btnPrimary");
            __builder.AddAttribute(94, "id", "btn_" + groupTransition.Transition.Identifier);
            // The foreach variable is fresh on each iteration, so each button's lambda captures
            // its own group transition.
            __builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RunMethod(groupTransition)));
            __builder.AddContent(97, groupTransition.Label);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Closes the outer row div opened before the transition loop.
        __builder.CloseElement();
    }
    #endregion
}
