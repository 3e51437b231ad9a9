/*
 * Contract for widgets that receive a page context and their layout item.
 */
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Services;

public interface IPageWidget
{
    PageContext PageContext { get; set; }
    WidgetLayoutItem LayoutItem { get; set; }
}
