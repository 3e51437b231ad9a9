/*
 * Renders fixed markup for a Bootstrap modal with a spinner, a text paragraph and close buttons.
 * It has no parameters or state, so every render is identical. Outside code can reach the parts
 * through their ids.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Welrodex.Client.Lib.Shared;

public class ModalMessage : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With a static backdrop and keyboard disabled, Bootstrap ignores backdrop clicks and
        // Escape, so the modal closes only through the two dismiss buttons.
        builder.AddMarkupContent(0,
            "<div class=\"modal fade\" id=\"spinnerModal\" tabindex=\"-1\" data-bs-backdrop=\"static\" data-bs-keyboard=\"false\" role=\"dialog\" aria-labelledby=\"exampleModalLabel\" aria-hidden=\"true\">" +
            "<div class=\"modal-dialog\" role=\"document\">" +
            "<div class=\"modal-content spinnerContent\">" +
            "<div class=\"modal-header right\"><button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button></div>\r\n\t\t\t" +
            "<div class=\"modal-body spinnerBody\"><div class=\"spinner\" id=\"spinnerImage\"></div></div>\r\n\t\t\t" +
            "<p id=\"spinnerText\"></p>\r\n\t\t\t" +
            "<div class=\"modal-footer\" id=\"spinnerClose\"><button type=\"button\" class=\"btn-primary\" data-bs-dismiss=\"modal\">Close</button></div>" +
            "</div></div></div>");
    }
}
