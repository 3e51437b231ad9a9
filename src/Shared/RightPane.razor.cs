/*
 * Hosts the auto-documenter and token-history panels in a collapsible column and forwards edit
 * contexts from the shared RightPaneState to them. Edit events pass through a debounce that keeps
 * only the newest context and delivers it after one quiet second. Navigation cancels any pending
 * delivery and pushes a null context at once. The pane rerenders only when a child's TryUpdate
 * reports a change, and the open/closed choice is loaded from local storage at start and saved on
 * every toggle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace Welrodex.Client.Lib.Shared;

public class RightPane: ComponentBase, IDisposable
{
    /// <summary>
    /// Set by reference capture during rendering, as is _tokenHistory, so both stay null until the
    /// first render completes; every use goes through a null-conditional.
    /// </summary>
    private AutoDocumenter _documenter;
    private TokenHistory _tokenHistory;
    /// <summary>
    /// True when the user collapsed the pane; stored in local storage under the key
    /// "LeftPaneClosed".
    /// </summary>
    private bool _closed;
    private Action<RightPaneEditContext> _handler;
    /// <summary>
    /// Shared by the debounce and OnLocationChanged; cancelling it drops whichever delayed delivery
    /// is pending.
    /// </summary>
    private CancellationTokenSource _eventCancellation;

    [Inject] private ILocalStorageService LocalStorage { get; set; }
    [Inject] private NavigationManager NavigationManager { get; set; }
    [Inject] private RightPaneState State { get; set; } 

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        // The styles that reserve width for the pane are emitted only while ShowPane is true, so a
        // closed or empty pane leaves the left pane its full width.
        if (ShowPane()) { __builder.AddMarkupContent(0, "<style b-845sjby66o>\r\n\t\tbody:not(.modal-open) .leftpane {\r\n\t\t\tmargin-right: 400px;\r\n\t\t}\r\n\r\n\t\t.rightpane {\r\n\t\t\ttransition: width 0.2s;\r\n\t\t\tfloat: right;\r\n\t\t}\r\n\r\n\t\tbody:not(.modal-open) .rightpane {\r\n\t\t\twidth: 400px;\r\n\t\t}\r\n\r\n\t\t.documentation{\r\n\t\t\tdisplay:none;\r\n\t\t}\r\n\r\n\t\t@media screen and (max-width: 1200px) {\r\n\r\n\t\t\t.leftpane {\r\n\t\t\t\ttransition: margin-right 0.2s;\r\n\t\t\t\tmargin-right: 0 !important;\r\n\t\t\t}\r\n\r\n\t\t\t.modal-open .rightpane {\r\n\t\t\t\tdisplay: none;\r\n\t\t\t}\r\n\r\n\t\t\t.rightpane {\r\n\t\t\t\twidth: 300px !important;\r\n\t\t\t\tbackdrop-filter: blur(20px);\r\n\t\t\t\t-webkit-backdrop-filter: blur(20px);\r\n\t\t\t}\r\n\t\t\t\r\n\t\t\t.lower\r\n\t\t\t{\r\n\t\t\t\tbackground-color: ##eaf7fb;\r\n\t\t\t}\r\n\r\n\t\t\t.documentation{\r\n\t\t\t\tdisplay:inline;\r\n\t\t\t}\r\n\t\t}\r\n\t</style>"); }
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "rightpane");
        __builder.AddAttribute(3, "b-845sjby66o");
        __builder.AddMarkupContent(4, "<div class=\"topper\" b-845sjby66o></div>");
        // The toggle shows whenever a child is visible, even while closed, so the pane can be
        // reopened.
        if ((_documenter?.IsVisible ?? false) || (_tokenHistory?.IsVisible ?? false)) { __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "closePane " + (_closed ? "closed" : "open"));
            __builder.AddAttribute(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, FlipVisibility));
            __builder.AddAttribute(8, "b-845sjby66o");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "alt", "Toggle right pane");
            __builder.AddAttribute(11, "b-845sjby66o");
            __builder.AddContent(12, (Microsoft.AspNetCore.Components.MarkupString)(_closed ? "&lt;" : "&gt;"));
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n\t\t\t");
            __builder.AddMarkupContent(14, "<span class=\"documentation\" b-845sjby66o>Close</span>");
            __builder.CloseElement(); }
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "lower");
        __builder.AddAttribute(17, "b-845sjby66o");
        __builder.OpenComponent(18, typeof(AutoDocumenter));
        __builder.AddComponentReferenceCapture(19, (__value) => {
            _documenter = (AutoDocumenter)__value;
        });
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\r\n\t\t");
        __builder.OpenComponent(21, typeof(TokenHistory));
        __builder.AddComponentReferenceCapture(22, (__value) => {
            _tokenHistory = (TokenHistory)__value;
        });
        __builder.CloseComponent();
        __builder.CloseElement(); 
        __builder.CloseElement(); 
    }

    protected override async Task OnInitializedAsync() {
        await base.OnInitializedAsync();
        // A missing entry reads as null and falls back to open.
        _closed = await LocalStorage.GetItemAsync<bool?>("LeftPaneClosed") ?? false;

        if (_handler != null)
        {
            State.OnEditContextChanged -= _handler;
        }
        _handler = CreateThrottledEventHandler(OnContextChanged, TimeSpan.FromMilliseconds(1000));
        State.OnEditContextChanged += _handler;

        NavigationManager.LocationChanged += OnLocationChanged;
    }

    public void Dispose()
    {
        State.OnEditContextChanged -= _handler;
        NavigationManager.LocationChanged -= OnLocationChanged;
    }

    private void OnLocationChanged(object sender, LocationChangedEventArgs e)
    {
        // Cancelling first keeps a delayed edit context from arriving after the page change and
        // replacing the null update below.
        if (_eventCancellation != null) _eventCancellation.Cancel();
        OnContextChanged(null);
    }

    private void OnContextChanged(RightPaneEditContext editContext)
    {
        var changed = 0;
        // Bitwise OR on an int, not ||, so both TryUpdate calls always run; a token context gives
        // the documenter all-null arguments and the history its token, and changed becomes 1 if either
        // reports a change.
        changed |= (_documenter?.TryUpdate((editContext as WorkflowRightPaneEditContext)?.Workflow,
            (editContext as WorkflowRightPaneEditContext)?.RelatedFlows,
            (editContext as WorkflowRightPaneEditContext)?.Transition) ?? false)
            ? 1
            : 0;
        changed |= (_tokenHistory?.TryUpdate((editContext as TokenRightPaneEditContext)?.Token,
            (editContext as TokenRightPaneEditContext)?.ExecuteTransfer,
            (editContext as TokenRightPaneEditContext)?.Mint) ?? false)
            ? 1
            : 0;

        if (changed != 0) StateHasChanged();
    }

    /// <summary>
    /// Before the first render both children are null, so this returns false.
    /// </summary>
    private bool ShowPane()
    {
        if ((_documenter?.IsVisible ?? false) || (_tokenHistory?.IsVisible ?? false))
        {
            return !_closed;
        }
        else
        {
            return false;
        }
    }

    private async Task FlipVisibility()
    {
        _closed = !_closed;
        // Persisted so the choice survives reloads; the EventCallback rerenders the pane once this
        // completes.
        await LocalStorage.SetItemAsync("LeftPaneClosed", _closed);
    }

    private Action<RightPaneEditContext> CreateThrottledEventHandler(Action<RightPaneEditContext> handler, TimeSpan throttle)
    {
        // Shared by every call of the returned delegate, so a delayed call delivers the newest
        // context, not the one that started its timer.
        RightPaneEditContext lastValue = null;
        return new Action<RightPaneEditContext>((RightPaneEditContext context) =>
        {
            lastValue = context;
            // Each event cancels the previous timer: events at 0 ms and 600 ms give one call at
            // about 1600 ms with the second context.
            if (_eventCancellation != null) _eventCancellation.Cancel();
            _eventCancellation = new CancellationTokenSource();

            // Passing the same token to ContinueWith keeps a cancelled delay from running the
            // handler.
            Task.Delay(throttle, _eventCancellation.Token).ContinueWith(_ =>
                handler(lastValue), _eventCancellation.Token);
        });
    }
}
