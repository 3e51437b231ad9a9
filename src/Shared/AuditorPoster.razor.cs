/*
 * Renders one auditor as a clickable card showing the logo, the name, the X and website links,
 * audit counts, the score and the add-on count. It also shows the duration when the audit has not
 * started, the total price, and a badge when selected. A click on the card toggles the selection:
 * SelectedAuditor becomes this card's Auditor, or null if it already was, and the setter reports
 * the change through SelectedAuditorChanged. Several cards can bind the same SelectedAuditor so
 * that at most one of them shows as selected. The price is the sum of GetCost over the audit's
 * scope, with one list shared by all the calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Client.Lib.Services;
using Welrodex.App.Model;
using Microsoft.AspNetCore.Components.Web;

namespace Welrodex.Client.Lib.Shared;

public class AuditorPoster : ComponentBase
{
    [Parameter] public AuditAndAuditor Auditor { get; set; }

    private AuditAndAuditor _selectedAuditor;

    [Parameter]
    public AuditAndAuditor SelectedAuditor
    {
        get => _selectedAuditor;
        set
        {
            // Skipping an unchanged value stops the parent's echo of the same value from firing
            // SelectedAuditorChanged again. The task from InvokeAsync is not awaited.
            if (_selectedAuditor == value) return;
            _selectedAuditor = value;
            SelectedAuditorChanged.InvokeAsync(value);
        }
    }

    [Parameter] public EventCallback<AuditAndAuditor> SelectedAuditorChanged { get; set; }

    /// <summary>
    /// Uses == between the bound selection and this card's pair, so a null selection never matches
    /// a bound Auditor.
    /// </summary>
    public bool IsSelected => SelectedAuditor == Auditor;

    private void SelectAuditor()
    {
        // Toggles the selection: a click on the selected card clears it to null, and a click on
        // any other card selects that card.
        SelectedAuditor = SelectedAuditor == Auditor ? null : Auditor;
    }

    private IList<AuditItem> GetScope()
    {
        var scope = Auditor?.Audit.GetScope();
        return scope?.ToList() ?? new List<AuditItem>();
    }

    /// <summary>
    /// Builds one scope list and passes that same list to every GetCost call. An empty scope gives
    /// 0.
    /// </summary>
    private decimal CalculatePrice()
    {
        IList<AuditItem> scope = GetScope();
        return scope.Sum(x => x.GetCost(scope));
    }

    /// <summary>
    /// Accepts only absolute http or https URLs. For example, "example.com" without a scheme fails
    /// the absolute parse, so no website link is rendered.
    /// </summary>
    private static bool IsWebUrl(string url) =>
        Uri.TryCreate(url, UriKind.Absolute, out var uri)
        && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

    [Inject] NavigationManager NavigationManager { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing without auditor details. The Audit itself is read later only through
        // null-conditional access.
        if (Auditor?.Auditor == null) return;
        var auditor = Auditor.Auditor;

        builder.OpenElement(0, "div");
        // When not selected, concatenating null leaves "row auditor " with a trailing space.
        builder.AddAttribute(1, "class", "row auditor " + (IsSelected ? "selected" : null));
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectAuditor));

        // profile picture
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "col col-auto");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "profileImage");
        builder.OpenElement(7, "img");
        // A blank Logo falls back to the bundled profile image. Otherwise the Logo value is turned
        // into a URL through GetBlobUrl.
        builder.AddAttribute(8, "src", string.IsNullOrWhiteSpace(auditor.Logo)
            ? "_content/Welrodex.Client.Lib/assets/audit/profile.png"
            : Services.NavigationManagerExtensions.GetBlobUrl(NavigationManager, auditor.Logo));
        builder.AddAttribute(9, "alt", "Auditor profile picture");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n\t");

        // profile info
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "col col-auto");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "profileInfo");

        builder.OpenElement(15, "h2");
        builder.AddContent(16, string.IsNullOrWhiteSpace(auditor.Name) ? "Unnamed Auditor" : auditor.Name);
        if (!string.IsNullOrWhiteSpace(auditor.XProfile))
        {
            builder.OpenElement(17, "a");
            // XProfile is appended as given to the profile URL, and the link is only rendered when
            // XProfile is not blank.
            builder.AddAttribute(18, "href", "https://www.twitter.com/" + auditor.XProfile);
            builder.AddAttribute(19, "target", "_blank");
            builder.AddMarkupContent(20, "<img class=\"posterImg\" src=\"_content/Welrodex.Client.Lib/assets/audit/x.png\" alt=\"add ons plus\">");
            builder.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(auditor.Website) && IsWebUrl(auditor.Website))
        {
            builder.OpenElement(21, "a");
            builder.AddAttribute(22, "href", auditor.Website);
            builder.AddAttribute(23, "target", "_blank");
            builder.AddMarkupContent(24, "<img class=\"posterImg\" src=\"_content/Welrodex.Client.Lib/assets/audit/world.png\" alt=\"add ons plus\">");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n\t\t\t");

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "row");

        // audit counts
        builder.AddMarkupContent(28, "<div class=\"col col-auto\"><img class=\"posterNetworkImg\" src=\"_content/Welrodex.Client.Lib/assets/icon_audited.png\" alt=\"audit verified\"></div>\r\n\t\t\t\t");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "col col-auto");
        builder.OpenElement(31, "span");
        builder.AddAttribute(32, "class", "platformAudits");
        builder.AddContent(33, auditor.CountPlatform);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n\t\t\t\t\t");
        builder.OpenElement(35, "span");
        builder.AddAttribute(36, "class", "totalAudits");
        builder.AddContent(37, "(");
        builder.AddContent(38, auditor.CountTotal);
        builder.AddContent(39, "+)");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\r\n\t\t\t\t");

        // score
        builder.AddMarkupContent(41, "<div class=\"col col-auto\"><img class=\"posterImg\" src=\"_content/Welrodex.Client.Lib/assets/audit/stars.png\" alt=\"score\"></div>\r\n\t\t\t\t");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "col col-auto");
        builder.OpenElement(44, "span");
        builder.AddAttribute(45, "class", "platformAudits");
        // A missing score shows as "5.0" and a missing score count as 1, so unrated auditors still
        // display numbers.
        builder.AddContent(46, (auditor.Score ?? 5m).ToString("0.0"));
        builder.CloseElement();
        builder.AddMarkupContent(47, "\r\n\t\t\t\t\t");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "totalAudits");
        builder.AddContent(50, "(");
        builder.AddContent(51, auditor.ScoreCount ?? 1);
        builder.AddContent(52, ")");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n\t\t\t\t");

        // add-ons
        builder.AddMarkupContent(54, "<div class=\"col col-auto\"><img class=\"posterImg\" src=\"_content/Welrodex.Client.Lib/assets/audit/plus.png\" alt=\"add ons plus\"></div>\r\n\t\t\t\t");
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "col col-auto");
        builder.OpenElement(57, "span");
        builder.AddAttribute(58, "class", "totalAudits");
        builder.AddContent(59, auditor.AddOns.Count);
        builder.AddContent(60, " add-ons");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(61, "\r\n\t");

        // price info
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "col");
        builder.OpenElement(64, "div");
        builder.AddAttribute(65, "class", "priceInfo");
        // The lifted comparison is false when Audit or its Stage is null, so the duration shows
        // unless the stage is above the default value.
        bool started = Auditor?.Audit?.Stage > default(AuditStage);
        if (!started)
        {
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "duration");
            builder.AddContent(68, auditor.GetTime());
            builder.AddContent(69, " days");
            builder.CloseElement();
        }
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "price");
        builder.AddContent(72, "$");
        builder.AddContent(73, CalculatePrice().ToString("# ##0.##"));
        builder.CloseElement();
        builder.CloseElement();
        // The badge is recomputed from IsSelected on each render, so it follows the latest bound
        // SelectedAuditor.
        if (IsSelected)
        {
            builder.AddMarkupContent(74, "<div class=\"selectedInfo\"><span class=\"selectedbadge\">selected</span></div>");
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
