/*
 * Renders one layout item and, through SetSelected, records a clicked widget with its enclosing
 * repeater as the shared context's selection.
 */
using Microsoft.AspNetCore.Components;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared.Widgets;

namespace Welrodex.Client.Lib.Shared
{ 
    public partial class LayoutItemComponent
    {
        /// <summary>
        /// Defaults to editing mode when the parent passes nothing.
        /// </summary>
        [Parameter] public bool IsEditing { get; set; } = true;
        [Parameter] public LayoutItem Item { get; set; }
        [Parameter] public WidgetManagerContext Context { get; set; }
        [Parameter] public WidgetRepeaterLayoutItem WidgetContainer { get; set; }
        [Parameter] public PageContext PageContext { get; set; }

        /// <summary>
        /// Sets both context fields together, so the repeater always matches the selected widget.
        /// </summary>
        private void SetSelected(WidgetLayoutItem widget)
        {
            Context.SelectedWidget = widget;
            Context.RepeaterLayoutItem = WidgetContainer;
        }
    }
}
