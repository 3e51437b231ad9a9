/*
 * Shows every icon from a new MetadataService as a clickable tile with its name, image and a check
 * mark on the one matching WorkflowMetadata.Image. Clicking a tile writes that icon's key into
 * WorkflowMetadata.Image and calls the model's StateHasChanged. The component itself re-renders
 * after the click handler because the callback is created with this component as receiver. That
 * redraws the check mark on the new tile. The service is created anew on every render, and each
 * pass again enumerates its icons.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;

namespace Welrodex.Client.Lib.Shared
{
    public class IconEditor : ComponentBase
    {
        private const string CssScope = "b-9245kj88wi";

        [Parameter]
        public WorkflowMetadata WorkflowMetadata { get;set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"row\" b-9245kj88wi><div class=\"col col-12\" b-9245kj88wi><h2 b-9245kj88wi>Select object icon</h2></div></div>\r\n");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.AddAttribute(3, CssScope);
            // A fresh MetadataService and icon list are built on each render of this component.
            foreach (var icon in new MetadataService().GetIcons())
            {
                builder.OpenElement(4, "div");
                builder.AddAttribute(5, "class", "col col-6 likeAButton");
                // A foreach variable is new on each pass, so each tile's lambda saves its own
                // icon, not the last one.
                builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveIcon(icon)));
                builder.AddAttribute(7, CssScope);
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "frame111-frame1683");
                builder.AddAttribute(10, CssScope);
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "frame111-frame17107");
                builder.AddAttribute(13, CssScope);
                builder.OpenElement(14, "div");
                // Only the tile whose key equals WorkflowMetadata.Image gets "checkmate-selected";
                // all others keep just "checkmate ".
                builder.AddAttribute(15, "class", "checkmate " + (WorkflowMetadata.Image == icon.Icon ? "checkmate-selected" : string.Empty));
                builder.AddAttribute(16, CssScope);
                builder.CloseElement();
                builder.AddMarkupContent(17, "\r\n                    ");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "frame111-text33 smsm-Semibold");
                builder.AddAttribute(20, CssScope);
                builder.AddContent(21, icon.Name);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n                ");
                builder.OpenElement(23, "img");
                // The same icon key names the asset file, e.g. "box" gives
                // "_content/Welrodex.Client.Lib/assets/icon_black_box.svg".
                builder.AddAttribute(24, "src", "_content/Welrodex.Client.Lib/assets/icon_black_" + icon.Icon + ".svg");
                builder.AddAttribute(25, "alt", "32logisticsparcel3312668");
                builder.AddAttribute(26, "class", "frame111-image32logisticsparcel");
                builder.AddAttribute(27, CssScope);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        private void SaveIcon(WorkflowIcon icon)
        {
            WorkflowMetadata.Image = icon.Icon;
            // This StateHasChanged belongs to the model object, not to this component, so whatever
            // that model notifies gets the change as well.
            WorkflowMetadata.StateHasChanged();
        }
    }
}
