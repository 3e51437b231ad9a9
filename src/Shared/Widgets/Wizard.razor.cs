/*
 * Renders a workflow item as a detail view beside forms for the transitions the user may run next.
 * `Initialize` must run before anything appears. It stores the item, finds its active state,
 * builds a separate copy of the layout's workflow and fills that copy with the item's values. It
 * then picks the transitions that may start from that state. `BuildRenderTree` reads this shared
 * state. The left column lists the item's plain properties. The right column gives each available
 * transition its inputs and a button. Inputs write into the copy's properties, and the button runs
 * the group transition that `Initialize` pointed at the copy's transition.
 */
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components.Forms;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Shared;
using Welrodex.Model.Services;
using Blazored.LocalStorage;
using System.Net.Http.Headers;

namespace Welrodex.Client.Lib.Shared.Widgets;

public class Wizard : PageWidgetBase
{
    /// <summary>
    /// Item being shown. It stays null until `Initialize` runs, and while it is null nothing
    /// renders.
    /// </summary>
    private WorkflowItem? currentItem;
    /// <summary>
    /// Copy of the layout workflow built in `Initialize`. Bound inputs write into its properties,
    /// so the layout's own workflow is left unchanged.
    /// </summary>
    private Workflow? _workflow = null;
    /// <summary>
    /// Status id of `currentItem` in the layout workflow. It is null when there is no item and is
    /// matched against each transition's `FromState` id.
    /// </summary>
    private int? activeState = null;
    /// <summary>
    /// Transitions of `_workflow` that are in the group and may start from the current state.
    /// Before `Initialize` assigns it, rendering stops early at the `currentItem` check.
    /// </summary>
    private IList<Transition> availableTransitions;

    [Inject] NetworkService NetworkService { get; set; }
    /// <summary>
    /// Sequence numbers are fixed per call site so the renderer can match elements between renders.
    /// Loops reuse the same numbers for each repetition, so new elements need new constant numbers
    /// rather than computed ones.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Guards against rendering before `Initialize` has set the item. `_workflow` and
        // `availableTransitions` are only assigned there.
        if (currentItem == null) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "row");
        __builder.AddAttribute(2, "b-at4ncfi3l0");
        __builder.OpenElement(3, "div");
        // The details column takes half the row when there are actions to show beside it and the
        // whole row otherwise. For example, no available transitions gives "col col-12".
        __builder.AddAttribute(4, "class", "col col-" + (availableTransitions.Any() ? 6 : 12));
        __builder.AddAttribute(5, "b-at4ncfi3l0");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "col col-12");
        __builder.AddAttribute(8, "b-at4ncfi3l0");
        __builder.OpenElement(9, "h1");
        __builder.AddAttribute(10, "b-at4ncfi3l0");
        __builder.AddContent(11, currentItem.GetString("name"));
        __builder.CloseElement();

        __builder.CloseElement();
        // The image is resolved through `NavigationManager.GetBlobUrl`. Nothing renders when the
        // value is null, empty or whitespace.
        var image = currentItem.GetString("image");
        if (!String.IsNullOrWhiteSpace(image))
        {
            __builder.OpenElement(12, "img");
            __builder.AddAttribute(13, "class", "uploadImage");
            __builder.AddAttribute(14, "src", NavigationManager.GetBlobUrl(image));
            __builder.AddAttribute(15, "alt", "property image");
            __builder.AddAttribute(16, "b-at4ncfi3l0");
            __builder.CloseElement();
        }

        // Lists only simple item properties. Foreign keys, addresses, Id, Status and blob or image
        // properties are filtered out; the image is shown separately above.
        foreach (var prop in _workflow.Properties
                     .Where(p => p is not ForeignKeyProperty && p.IsItemProperty() && p is not AddressProperty && p is not RestrictedAddressProperty
                                 && p.Name != "Id" && p.Name != "Status" && p is not BlobProperty && p is not ImageProperty))
        {
            __builder.OpenElement(17, "p");
            __builder.AddAttribute(18, "b-at4ncfi3l0");
            __builder.OpenElement(19, "b");
            __builder.AddAttribute(20, "b-at4ncfi3l0");
            __builder.AddContent(21, prop.Name);
            __builder.AddContent(22, ":");
            __builder.CloseElement();
            __builder.AddMarkupContent(23, "\r\n                ");
            // Values are looked up by the property name converted with `ToMemberCase`. A null
            // result is shown as "-".
            __builder.AddContent(24, currentItem.GetString(prop.Name.ToMemberCase()) ?? "-");
            __builder.CloseElement();
        }

        __builder.CloseElement();
        // The actions column is emitted only when at least one transition can run.
        if (availableTransitions.Any())
        {
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "col col-6 row flowDetailsActions");
            __builder.AddAttribute(27, "b-at4ncfi3l0");
            foreach (var transition in availableTransitions)
            {
                foreach (var param in transition.Properties)
                {
                    // A struct property is expanded into its members under a heading with the
                    // struct's name. Any other property is treated as a one-element list, so the
                    // same loop renders both cases.
                    var structProperty = param as StructProperty;
                    var parameters = structProperty != null ? structProperty.Members.ToList() : new[] { param }.ToList();
                    if (structProperty != null)
                    {
                        __builder.OpenElement(28, "div");
                        __builder.AddAttribute(29, "class", "col col-12");
                        __builder.AddAttribute(30, "b-at4ncfi3l0");
                        __builder.OpenElement(31, "h2");
                        __builder.AddAttribute(32, "b-at4ncfi3l0");
                        __builder.AddContent(33, structProperty.Name);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                    foreach (var parameter in parameters)
                    {
                        __builder.OpenElement(34, "div");
                        __builder.AddAttribute(35, "class", "col col-4 flowDetailsName");
                        __builder.AddAttribute(36, "b-at4ncfi3l0");
                        __builder.OpenElement(37, "b");
                        __builder.AddAttribute(38, "b-at4ncfi3l0");
                        __builder.AddContent(39, parameter.Name);
                        __builder.AddContent(40, ":");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(41, "\r\n                        ");
                        __builder.OpenElement(42, "div");
                        __builder.AddAttribute(43, "class", "col col-8");
                        __builder.AddAttribute(44, "b-at4ncfi3l0");
                        // Blob parameters get a file picker. `Upload` receives the selected file
                        // together with the parameter it should fill.
                        if (parameter is BlobProperty blobParameter)
                        {
                            __builder.OpenComponent<InputFile>(45);
                            __builder.AddAttribute(46, "OnChange", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs>(this,async e =>
                            {
                                await this.Upload(e, blobParameter);
                            })));
                            __builder.CloseComponent();
                            // A preview appears only once the blob has a value, as an image or as
                            // a link depending on its type. Other types show only the picker.
                            if (!String.IsNullOrEmpty(blobParameter.Value))
                                switch (blobParameter.Type)
                                {
                                    case PropertyType.Image:
                                        __builder.OpenElement(47, "img");
                                        __builder.AddAttribute(48, "class", "uploadImage");
                                        __builder.AddAttribute(49, "src", blobParameter.GetUrl());
                                        __builder.AddAttribute(50, "alt", "property image");
                                        __builder.AddAttribute(51, "b-at4ncfi3l0");
                                        __builder.CloseElement();
                                        break;
                                    case PropertyType.File:
                                        __builder.OpenElement(52, "span");
                                        __builder.AddAttribute(53, "b-at4ncfi3l0");
                                        __builder.AddContent(54, "File url: ");
                                        __builder.OpenElement(55, "a");
                                        __builder.AddAttribute(56, "href", blobParameter.GetUrl());
                                        __builder.AddAttribute(57, "b-at4ncfi3l0");
                                        __builder.AddContent(58, blobParameter.GetUrl());
                                        __builder.CloseElement();
                                        __builder.CloseElement();
                                        break;
                                }
                        }
                        else if (parameter is FloatProperty floatParameter)
                        {
                            __builder.OpenElement(59, "input");
                            __builder.AddAttribute(60, "type", "text");
                            __builder.AddAttribute(61, "id", transition.Identifier);
                            __builder.AddAttribute(62, "placeholder", parameter.Name);
                            __builder.AddAttribute(63, "value", BindConverter.FormatValue(floatParameter.DecimalValue));
                            // The binder writes the parsed number back into `DecimalValue` on the
                            // property of `_workflow`. The transition reads its inputs from there
                            // when it runs.
                            __builder.AddAttribute(64, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => floatParameter.DecimalValue = __value, floatParameter.DecimalValue));
                            __builder.SetUpdatesAttributeName("value");
                            __builder.AddAttribute(65, "b-at4ncfi3l0");
                            __builder.CloseElement();
                            if (floatParameter is MoneyProperty)
                            {
                                __builder.OpenElement(66, "span");
                                __builder.AddAttribute(67, "class", "moneySign");
                                __builder.AddAttribute(68, "b-at4ncfi3l0");
                                // The price character comes from `NetworkService` for this
                                // workflow and its metadata. It is inserted as raw markup.
                                __builder.AddContent(69, (MarkupString)NetworkService?.GetPriceCharacter(_workflow, PageContext.GetMetadata(LayoutItem.Workflow)));
                                __builder.CloseElement();
                            }
                        }
                        else
                        {
                            __builder.OpenElement(70, "input");
                            // Other parameter types map to an HTML input type via `ToInputType`.
                            // Any extra attributes for that type from `CustomInputAttributes` are
                            // spread onto the same element.
                            __builder.AddAttribute(71, "type", parameter.Type.ToInputType());
                            __builder.AddMultipleAttributes(72, Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(CustomInputAttributes(parameter.Type)));
                            __builder.AddAttribute(73, "id", transition.Identifier);
                            __builder.AddAttribute(74, "placeholder", parameter.Name);
                            __builder.AddAttribute(75, "value", BindConverter.FormatValue(parameter.Value));
                            __builder.AddAttribute(76, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => parameter.Value = __value, parameter.Value));
                            __builder.SetUpdatesAttributeName("value");
                            __builder.AddAttribute(77, "b-at4ncfi3l0");
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                    }
                }

                // Only payments with funds flowing in or out get an amount field. `Distinct` keeps
                // a value property shared by several payments from being rendered twice.
                foreach (var paymentValueProperty in transition.Payment.Where(x =>
                             x.FundsOrigin == PaymentFundsOrigin.In || x.FundsOrigin == PaymentFundsOrigin.Out)
                             .Select(x => x.ValueProperty).Distinct())
                {
                    __builder.OpenElement(78, "div");
                    __builder.AddAttribute(79, "class", "col col-4 flowDetailsName");
                    __builder.AddAttribute(80, "b-at4ncfi3l0");
                    __builder.OpenElement(81, "b");
                    __builder.AddAttribute(82, "class", "payment");
                    __builder.AddAttribute(83, "b-at4ncfi3l0");
                    __builder.AddContent(84, paymentValueProperty.Name);
                    __builder.AddContent(85, ":");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(86, "\r\n                    ");
                    __builder.OpenElement(87, "div");
                    __builder.AddAttribute(88, "class", "col col-8");
                    __builder.AddAttribute(89, "b-at4ncfi3l0");
                    // If the payment amount is already one of the transition's own properties, its
                    // input was rendered above. Only the label is repeated here, with an empty
                    // cell, so the same value is not edited in two places.
                    if (!transition.Properties.Any(p => p.Name == paymentValueProperty.Name))
                    {
                        __builder.OpenElement(90, "input");
                        __builder.AddAttribute(91, "id", transition.Identifier);
                        __builder.AddAttribute(92, "type", "text");
                        __builder.AddAttribute(93, "placeholder", paymentValueProperty.Name);
                        __builder.AddAttribute(94, "value", BindConverter.FormatValue(paymentValueProperty.DecimalValue));
                        __builder.AddAttribute(95, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => paymentValueProperty.DecimalValue = __value, paymentValueProperty.DecimalValue));
                        __builder.SetUpdatesAttributeName("value");
                        __builder.AddAttribute(96, "b-at4ncfi3l0");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(97, "\r\n                            ");
                        __builder.OpenElement(98, "span");
                        __builder.AddAttribute(99, "class", "moneySign");
                        __builder.AddAttribute(100, "b-at4ncfi3l0");
                        __builder.AddContent(101, (MarkupString)NetworkService?.GetPriceCharacter(_workflow, PageContext.GetMetadata(LayoutItem.Workflow)));
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                __builder.OpenElement(102, "div");
                __builder.AddAttribute(103, "class", "col col-12");
                __builder.AddAttribute(104, "b-at4ncfi3l0");
                __builder.OpenElement(105, "button");
                __builder.AddAttribute(106, "class", "btnPrimary");
                __builder.AddAttribute(107, "id", "btn_" + transition.Identifier);
                // The button runs the first group transition registered under this name.
                // `Initialize` has pointed that entry at the copy's transition, so it uses the
                // values typed into the inputs above.
                __builder.AddAttribute(108, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => RunMethod(GroupTransitions[transition.Name].First())));
                __builder.AddAttribute(109, "b-at4ncfi3l0");
                __builder.AddContent(110, transition.Name);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    protected override async Task Initialize(WorkflowItem? item)
    {
        // Base initialization runs first, because the steps below read `LayoutItem`, `PageContext`
        // and `GroupTransitions`.
        await base.Initialize(item);
        currentItem = item;
        // The active state is taken from the layout's workflow. With no item it stays null.
        activeState = currentItem != null ? LayoutItem.Workflow.GetActiveStatus(currentItem) : null;

        var serializer = new WorkflowSerializer();
        // A serialize and deserialize round trip with the metadata's features gives an independent
        // workflow. Setting values on it cannot alter `LayoutItem.Workflow`.
        _workflow = serializer.Deserialize(serializer.Serialize(LayoutItem.Workflow), LayoutItem.WorkflowMetadata.Features);
        // Related workflows are the other workflows of the page group. Entries with the same Url
        // as this one are excluded.
        _workflow.SetRelated(PageContext.Group.Workflows.Select(x => x.Item2).Where(x => x.Url != _workflow.Url).ToList());
        // Loads the item's values into the copy's properties, so inputs start with the current
        // data.
        _workflow.SetPropertyValues(currentItem);

        // For a saved item (Id > 0), a transition must start from the active state. For a new item
        // (Id == 0), only transitions without a `FromState` qualify. For example, Id 5 in state 3
        // keeps transitions whose `FromState` id is 3. A negative Id matches neither branch, so no
        // actions are shown.
        availableTransitions = _workflow.Transitions
            .Where(x => GroupTransitions.Contains(x.Name))
            .Where(x => (Id > 0 && x.FromState?.Id == activeState) || (Id == 0 && x.FromState == null)).ToList();
        foreach (var transition in availableTransitions) foreach (var groupTransition in GroupTransitions[transition.Name]) groupTransition.Transition = transition; // the buttons run the clone's transitions, which hold the inputs
        // The fields have changed outside the normal render cycle, so a re-render is requested to
        // show the item and its actions.
        StateHasChanged();
    }
}
