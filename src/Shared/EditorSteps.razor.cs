/*
 * Renders an unordered list with one item per workflow edit step that has a positive order, sorted
 * by that order, and marks as active every step up to and including the current step in
 * WorkflowMetadata. Each item shows a bullet image, the step name in upper case and a line image.
 * GetStepOrder is both the filter and the sort key, so enum values it maps to 0 never appear.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Model;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared
{
    public class EditorSteps : ComponentBase
    {
        [Parameter]
        public WorkflowMetadata WorkflowMetadata { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "ul");
            __builder.AddAttribute(1, "class", "flowSteps");
            __builder.AddAttribute(2, "b-mmw26t4x82");
            // Distinct keeps enum members that share a value from producing duplicate items, and
            // the Where drops every value GetStepOrder maps to 0.
            foreach (var step in Enum.GetValues<WorkflowEditStep>().Distinct().Where(x => GetStepOrder(x) > 0).OrderBy(GetStepOrder))
            {
                // If WorkflowMetadata is null or EditStep holds no value, no step is active. For
                // example, with current States (3), Basics, Object and States are active and
                // Actions through Deploy are not.
                var isActive = WorkflowMetadata?.EditStep is WorkflowEditStep current
                    && GetStepOrder(step) <= GetStepOrder(current);
                // The sequence numbers stay the same on every loop pass because they mark source
                // positions for render diffing, not item indexes.
                __builder.OpenElement(3, "li");
                __builder.AddAttribute(4, "class", "flowStep " + (isActive ? "activeStep" : string.Empty));
                __builder.AddAttribute(5, "b-mmw26t4x82");
                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "stepsBullet");
                __builder.AddAttribute(8, "b-mmw26t4x82");
                __builder.OpenElement(9, "img");
                __builder.AddAttribute(10, "src", "_content/Welrodex.Client.Lib/assets/steps_bullet_" + (isActive ? "active" : string.Empty) + ".svg");
                __builder.AddAttribute(11, "alt", "stepsbullet");
                __builder.AddAttribute(12, "b-mmw26t4x82");
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n\t\t\t\t<br b-mmw26t4x82>\r\n\t\t\t\t");
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "b-mmw26t4x82");
                __builder.AddContent(16, step.ToString().ToUpper());
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(17, "\r\n\t\t\t");
                __builder.AddMarkupContent(18, "<div class=\"stepsLine\" b-mmw26t4x82><img src=\"_content/Welrodex.Client.Lib/assets/steps_line.svg\" alt=\"steps line\" b-mmw26t4x82></div>");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        /// <summary>
        /// Maps each step to its 1-based display position. Any other value returns 0. Such a value
        /// is hidden, and as the current step it leaves nothing active, since every shown step
        /// orders above 0.
        /// </summary>
        private static int GetStepOrder(WorkflowEditStep step)
        {
            switch (step)
            {
                case WorkflowEditStep.Basics:
                    return 1;
                case WorkflowEditStep.Object:
                    return 2;
                case WorkflowEditStep.States:
                    return 3;
                case WorkflowEditStep.Actions:
                    return 4;
                case WorkflowEditStep.Users:
                    return 5;
                case WorkflowEditStep.Review:
                    return 6;
                case WorkflowEditStep.Deploy:
                    return 7;
                default:
                    return 0;
            }
        }
    }
}
