/*
 * Shares the selected widget and repeater item between components; assigning SelectedWidget always
 * raises StateHasChanged, even when the same item is assigned again.
 */
using System;
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Data;

public class WidgetManagerContext
{
    private WidgetLayoutItem _selectedWidget;
    public WidgetRepeaterLayoutItem RepeaterLayoutItem { get; set; }

    public WidgetLayoutItem SelectedWidget
    {
        get => _selectedWidget;
        set
        {
            _selectedWidget = value;
            StateHasChanged?.Invoke();
        }
    }

    public event Action StateHasChanged;
}
