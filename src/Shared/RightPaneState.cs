/*
 * Holds the current right-pane edit context and tells subscribers each time Update replaces it or
 * Refresh re-announces it.
 */
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Shared;

public class RightPaneState
{
    public RightPaneEditContext Context { get; set; }
    public event Action<RightPaneEditContext> OnEditContextChanged;
    public void Update(RightPaneEditContext context)
    {
        Context = context;
        Refresh();
    }

    public void Refresh()
    {
        // With no subscribers this does nothing.
        OnEditContextChanged?.Invoke(Context);
    }
}
