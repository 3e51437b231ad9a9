/*
 * Placeholder page widget that renders only a fixed "Banner" heading; it accepts the page context
 * and layout item parameters but never reads them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Services;

namespace Welrodex.Client.Lib.Shared.Widgets
{
    public class Banner : ComponentBase, IPageWidget
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h3>Banner</h3>");
        }

        [Parameter] public PageContext PageContext { get; set; }
        [Parameter] public WidgetLayoutItem LayoutItem { get; set; }
    }
}
