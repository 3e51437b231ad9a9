/*
 * Lays out the page shell. An inline style gives the left pane a background image and removes it
 * under any element with the nochrome class. The layout then renders, in order, an update
 * detector, the right pane, the left pane holding NavMenu and the page Body, and a modal message
 * host.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Client.Lib.Data;

namespace Welrodex.Client.Lib.Shared;

public class MainLayout : LayoutComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<style b-s4s47nmgp7>\r\n\t.leftpane {\r\n\t\tbackground-image: url(/_content/Welrodex.Client.Lib/assets/background.png);\r\n\t}\r\n\r\n\t.nochrome .leftpane {\r\n\t\tbackground-image: none;\r\n\t}\r\n</style>\r\n");
        builder.OpenComponent<Welrodex.Lib.Shared.UpdateAvailableDetector>(1);
        builder.CloseComponent();
        builder.AddMarkupContent(2, "\r\n");
        builder.OpenComponent<RightPane>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "leftpane");
        builder.AddAttribute(7, "b-s4s47nmgp7");
        builder.OpenComponent<NavMenu>(8);
        // A new PageTheme is built on every render, so NavMenu always receives a non-null Theme
        // and never takes its null-Theme fallbacks.
        builder.AddAttribute(9, "Theme", new PageTheme());
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\r\n\t");
        builder.AddContent(11, Body);
        builder.CloseElement();

        builder.AddMarkupContent(12, "\r\n");
        builder.OpenComponent<ModalMessage>(13);
        builder.CloseComponent();
    }
}
