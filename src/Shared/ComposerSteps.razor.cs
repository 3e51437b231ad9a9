/*
 * Renders a list with one item per ComposerEditStep value, each holding a bullet image, the step's
 * name in upper case and a line image. Items up to and including the metadata's current edit step
 * are marked active, which changes both their class and their bullet image.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared;

public class ComposerSteps : ComponentBase
{
    private const string ScopeAttribute = "b-1m9dqsssiq";

    [Parameter]
    public WorkflowGroupMetadata WorkflowGroupMetadata { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "ul");
        __builder.AddAttribute(1, "class", "flowSteps");
        __builder.AddAttribute(2, ScopeAttribute);

        // Enum.GetValues returns the values sorted by their underlying number, the same order the
        // <= comparison below uses.
        foreach (var step in Enum.GetValues<ComposerEditStep>())
        {
            var editStep = WorkflowGroupMetadata?.EditStep;
            // Example: if the current step is the third value, the first three items are active;
            // null metadata or a null step leaves every item inactive.
            var isActive = editStep.HasValue && step <= editStep.Value;

            __builder.OpenElement(3, "li");
            __builder.AddAttribute(4, "class", "flowStep " + (isActive ? "activeStep" : string.Empty));
            __builder.AddAttribute(5, ScopeAttribute);
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "stepsBullet");
            __builder.AddAttribute(8, ScopeAttribute);
            __builder.OpenElement(9, "img");
            // Active items load steps_bullet_active.svg and inactive ones steps_bullet_.svg.
            __builder.AddAttribute(10, "src", "_content/Welrodex.Client.Lib/assets/steps_bullet_" + (isActive ? "active" : string.Empty) + ".svg");
            __builder.AddAttribute(11, "alt", "stepsbullet");
            __builder.AddAttribute(12, ScopeAttribute);
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n                <br " + ScopeAttribute + ">\r\n                ");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, ScopeAttribute);
            __builder.AddContent(16, step.ToString().ToUpper());
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n            ");
            // Every item, including the last, ends with a line image.
            __builder.AddMarkupContent(18, "<div class=\"stepsLine\" " + ScopeAttribute + "><img src=\"_content/Welrodex.Client.Lib/assets/steps_line.svg\" alt=\"steps line\" " + ScopeAttribute + "></div>");
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
