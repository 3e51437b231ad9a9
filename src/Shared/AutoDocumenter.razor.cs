/*
 * Turns the workflow being edited into a markdown document and shows it as HTML, with a copy link
 * and, for free subscribers, a subscribe prompt. A caller pushes data in through TryUpdate, which
 * rebuilds the text with Document and rerenders only when something changed. The stored markdown
 * then drives visibility, rendering and copying. On init the component asks the authentication
 * provider for the profile and sets CanViewFullDocs, which GetEligibleMarkdown uses to cut what is
 * shown and copied to the first 800 characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MarkdownSharp;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Helpers;
using Welrodex.Model.Helpers;

namespace Welrodex.Client.Lib.Shared;

public class AutoDocumenter : ComponentBase
{
    /// <summary>
    /// Bare attribute put on every element this component renders, including those inside raw
    /// markup strings, so styles scoped to this component match them.
    /// </summary>
    private const string ScopeAttribute = "b-bx6ned0qqz";

    /// <summary>
    /// Last generated document; empty or whitespace means the component renders nothing and
    /// IsVisible is false.
    /// </summary>
    private string _markdown = string.Empty;
    /// <summary>
    /// Transition selected at the last TryUpdate, kept so that a change of selection counts as a
    /// change on its own.
    /// </summary>
    private Transition _previousTransition;

    [Inject]
    public Web3AuthenticationStateProvider _authStateProvider { get; set; }

    [Inject]
    private SubscribeHandler SubscribeHandler { get; set; }

    [Inject]
    private ServiceClient Client { get; set; }

    [Inject]
    private IJSRuntime JsRuntime { get; set; }

    public bool IsVisible => !string.IsNullOrWhiteSpace(_markdown);

    public bool CanViewFullDocs { get; private set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // With no document there is nothing to render, not even the copy link.
        if (string.IsNullOrWhiteSpace(_markdown))
        {
            return;
        }

        __builder.AddMarkupContent(0, "<div " + ScopeAttribute + "><a name=\"documentationtop\" " + ScopeAttribute + "></a></div>\r\n");
        __builder.OpenElement(1, "p");
        __builder.AddAttribute(2, "class", "copylink");
        __builder.AddAttribute(3, ScopeAttribute);
        __builder.OpenElement(4, "a");
        __builder.AddAttribute(5, "href", "javascript:void(0)");
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Copy));
        __builder.AddAttribute(7, ScopeAttribute);
        __builder.AddContent(8, "Copy markdown");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(9, "\r\n");
        // Converts the eligible markdown to HTML and inserts it unescaped; for free users this is
        // the 800-character cut, so the rendered page and the copied text match.
        __builder.AddContent(10, (MarkupString)new Markdown().Transform(GetEligibleMarkdown()));

        // The subscribe prompt appears only for users limited to the cut text.
        if (!CanViewFullDocs)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "fulldocs");
            __builder.AddAttribute(13, ScopeAttribute);
            __builder.OpenElement(14, "p");
            __builder.AddAttribute(15, ScopeAttribute);
            __builder.AddMarkupContent(16, "Subscribe to view the full auto-generated documentation.<br " + ScopeAttribute + ">");
            __builder.OpenElement(17, "button");
            __builder.AddAttribute(18, "class", "btnSecondary btnSmall");
            __builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                SubscribeHandler.Subscribe(null);
            }));
            __builder.AddAttribute(20, ScopeAttribute);
            __builder.AddMarkupContent(21, "Subscribe &#128274;");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        var authenticate = await _authStateProvider.Authenticate();
        // A null profile is unequal to Free, so it also leaves CanViewFullDocs true; only an
        // explicit Free status limits the docs.
        var authenticationState = await _authStateProvider.GetProfile(authenticate);
        
        // Can view the full docs
        CanViewFullDocs = authenticationState?.SubscriptionStatus != SubscriptionStatus.Free;
    }

    /// <summary>
    /// Called by RightPane with the edited workflow (all null when another page shows). Rebuilds the
    /// markdown and returns true when it or the selected transition changed.
    /// </summary>
    public bool TryUpdate(Workflow workflow, IList<Workflow> related, Transition transition)
    {
        // A null workflow yields empty markdown, which hides the component, so Document is only
        // called with a non-null workflow.
        var markdown = workflow == null ? string.Empty : Document(workflow, related, transition);
        // True when the text or the selected transition differs from the last call; both fields
        // are overwritten whether or not anything changed.
        var changed = markdown != _markdown || transition != _previousTransition;
        _markdown = markdown;
        _previousTransition = transition;
        // No parameters, so the pane's rerender does not rerender this component.
        if (changed) StateHasChanged();
        return changed;
    }

    /// <summary>
    /// Builds the document as sections: title and counts, properties with their flags, states with
    /// owners, one subsection per transition, then related flows. The workflow and its lists must
    /// be non-null, while many nested references go through ?. and print as empty names when
    /// missing.
    /// </summary>
    private static string Document(Workflow wf, IList<Workflow> related, Transition selected)
    {
        var md = new StringBuilder();
        md.AppendLine($"# {wf.ProjectName}").AppendLine();
        md.AppendLine($"The {wf.ObjectName} workflow has {wf.States.Count} states and {wf.Transitions.Count} transitions.").AppendLine();
        md.AppendLine("## Properties").AppendLine();
        foreach (var p in wf.Properties)
            md.AppendLine($"- **{p.Name}** ({p.Type.GetEnumDescription()})" + (p.IsGlobal ? ", global" : "") +
                          (p.Transient ? ", not stored on the blockchain" : "") + (p.Unique ? ", unique" : ""));
        md.AppendLine().AppendLine("## States").AppendLine();
        foreach (var s in wf.States)
            md.AppendLine($"- **{s.Name}**" + (s.Owner == null ? "" : $", owned by {s.Owner.Name}"));
        md.AppendLine().AppendLine("## Transitions").AppendLine();
        // The selected transition comes first.
        foreach (var t in wf.Transitions.OrderBy(x => x != selected))
        {
            // OrderBy sorts false before true and keeps the rest in their original order; with no
            // selection, or one not in the list, every key is true and the order is unchanged.
            md.AppendLine($"### {t.Name}").AppendLine();
            if (!string.IsNullOrWhiteSpace(t.Description)) md.AppendLine(t.Description).AppendLine();
            // A transition with no source state is listed as starting from a new item.
            md.AppendLine($"- From: {t.FromState?.Name ?? "new item"}");
            // A conditional target lists both branches around its condition; any other target
            // prints just its name.
            md.AppendLine(t.ToState is ConditionalState cs
                ? $"- To: {cs.TrueState?.Name} if `{cs.Condition}`, otherwise {cs.FalseState?.Name}"
                : $"- To: {t.ToState?.Name}");
            if (t.Properties.Any()) md.AppendLine($"- Parameters: {string.Join(", ", t.Properties.Select(p => p.Name))}");
            // Prints the runtime type name without its suffix, so a class named OwnerAccessRight
            // would print as Owner.
            if (t.AccessRight != null) md.AppendLine($"- Access: {t.AccessRight.GetType().Name.Replace("AccessRight", "")}");
            // Validations and calculations with a blank condition are skipped, as are calls below
            // that have no external workflow.
            foreach (var v in t.Validations.Where(v => !string.IsNullOrWhiteSpace(v.Condition))) md.AppendLine($"- Validates: {v.Property?.Name} `{v.Condition}`");
            foreach (var c in t.Calculations.Where(c => !string.IsNullOrWhiteSpace(c.Condition))) md.AppendLine($"- Sets: {c.Property?.Name} = `{c.Condition}`");
            foreach (var p in t.Payment)
                md.AppendLine($"- Pays: {p.ValueProperty?.Name} to {p.AddressProperty?.Name} ({p.FundsOrigin.GetEnumDescription()})");
            foreach (var r in t.Rpc.Where(r => r.ExternalWorkflow != null))
                md.AppendLine($"- Calls: {r.ExternalTransition?.Name} of {r.ExternalWorkflow.ProjectName}");
            md.AppendLine();
        }
        // The section is written only when related is non-null and has at least one entry.
        if (related?.Any() == true)
        {
            md.AppendLine("## Related flows").AppendLine();
            foreach (var r in related) md.AppendLine($"- {r.ProjectName} ({r.Url})");
        }
        return md.ToString();
    }

    private async Task Copy()
    {
        // Copies the same text that is rendered, so free users get the 800-character cut; the
        // second call depends on a page script function.
        await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", GetEligibleMarkdown());
        await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Copied to clipboard!");
    }

    private string GetEligibleMarkdown()
    {
        if (!CanViewFullDocs)
        {
            // Example: a 2,000-character document yields its first 800 characters, while a
            // 300-character one is returned whole because the length caps the range.
            return _markdown[..Math.Min(_markdown.Length, 800)];
        }

        return _markdown;
    }
}
