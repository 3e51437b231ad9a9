/*
 * Renders the signed-in user's profile page by building a Blazor render tree by hand, with
 * Bootstrap tab markup for a subscription pane, a tokens pane, an optional auditor pane and an
 * API-key pane. OnInitializedAsync authenticates first and then loads the profile, the user's
 * tokens and the key list; until Keys
 * is non-null only the page title renders. Button handlers call the injected ServiceClient and
 * auth provider and update the page's private fields, and Blazor re-renders after each event
 * callback completes. Auditor data is fetched only when the Auditor tab is clicked, which also
 * swaps the EditContext over to the loaded object before the form appears.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Lib.Shared;
using Welrodex.Lib.Shared.Blockchain;
using Welrodex.App.Model;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Pages;

/// <summary>
/// Routed at /Profile; the Authorize attribute means the page is reached only once authorization
/// succeeds, and MainLayout wraps its output.
/// </summary>
[Authorize]
[Layout(typeof(MainLayout))]
[Route("/Profile")]
public class Profile : ComponentBase, IWalletVisible
{
    /// <summary>
    /// Added as a bare attribute to every element built below, and the same text is also written
    /// inside each markup literal. Changing it here alone would leave the literal-built elements
    /// carrying the old value, so styles keyed on the attribute would match only half the page.
    /// </summary>
    private const string Scope = "b-o3q32a5g04";

    /// <summary>The billing portal link's base; set from the "BillingPortalUrl" setting (client/Registrations.cs).</summary>
    public static string BillingPortalUrl { get; set; } = "https://billing.stripe.com/p/login/YOUR_BILLING_PORTAL_ID";

    /// <summary>
    /// Shared wallet settings. It is passed to the Ethereum component as its Wallet and to GetFlow
    /// in SetWallet, so both see the same selected chain; it starts with the EVM kind and SetWallet
    /// forces SelectedChain to Eth.
    /// </summary>
    public Welrodex.Model.AccountMetadata Chain = new Welrodex.Model.AccountMetadata(){SelectedBlockchainKind = BlockchainKind.Evm};
    /// <summary>
    /// Null until OnInitializedAsync has loaded the key list. BuildRenderTree renders only the
    /// title while it is null, so it also serves as the page's loaded flag.
    /// </summary>
    private string[] Keys;
    /// <summary>The user's tokens, listed in the Tokens pane.</summary>
    private TokenMetadata[] Tokens;
    /// <summary>
    /// Holds a freshly generated key and is the only place its full text appears on the page; it is
    /// cleared on init and on every revoke.
    /// </summary>
    private string NewKey;

    /// <summary>
    /// Selection shown in the AuditScope preview. It is two-way bound to AuditorPoster, and
    /// LoadAuditProfile sets it to Auditor so the scope appears without a click.
    /// </summary>
    private AuditAndAuditor SelectedAuditor { get; set; }
    
    /// <summary>
    /// Assigned by the component reference capture in BuildAuditorForm, so it stays null until the
    /// auditor form has rendered once; SetWallet depends on that having happened.
    /// </summary>
    public Ethereum Wallet { get; set; }

    /// <summary>
    /// Each builder call carries a fixed sequence number that the renderer uses to match frames
    /// between renders. Numbers must stay constant per call site and should rise in source order:
    /// the form helper owns 139–410 and this method continues at 411. Every OpenElement or
    /// OpenComponent is balanced by a Close call in the same order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Profile")));
        builder.CloseComponent();
        // Return before any section opens so a partly loaded page never shows. Async init yields
        // at each await, and Blazor may render in between.
        if (Keys == null)
        {
            return;
        }

        // A missing profile counts as not an auditor. The tab button and its pane are both gated
        // on this one value, so a tab never points at a pane that was not rendered.
        var isAuditor = ProfileMetadata?.Claims.HasFlag(ProfileClaims.Auditor) ?? false;

        builder.OpenElement(3, "section");
        builder.AddAttribute(4, Scope);

        // Tabs
        builder.OpenElement(5, "div");
        // Tab strip row; the panes below are siblings of it inside the section, and Bootstrap
        // shows one pane at a time.
        builder.AddAttribute(6, "class", "row");
        builder.AddAttribute(7, Scope);
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "col col-12");
        builder.AddAttribute(10, Scope);
        builder.OpenElement(11, "ul");
        builder.AddAttribute(12, "class", "nav nav-tabs");
        builder.AddAttribute(13, "id", "myTab");
        builder.AddAttribute(14, "role", "tablist");
        builder.AddAttribute(15, Scope);
        // Static tab buttons. Each data-bs-target must equal a pane id below, such as
        // #subscription or #api, for Bootstrap's tab switching to find the pane.
        builder.AddMarkupContent(16, "<li class=\"nav-item\" role=\"presentation\" b-o3q32a5g04><button class=\"nav-link active\" id=\"subscription-tab\" data-bs-toggle=\"tab\" data-bs-target=\"#subscription\" type=\"button\" role=\"tab\" aria-controls=\"subscription\" aria-selected=\"true\" b-o3q32a5g04>Subscription</button></li>\r\n\t\t\t\t");
        builder.AddMarkupContent(17, "<li class=\"nav-item\" role=\"presentation\" b-o3q32a5g04><button class=\"nav-link\" id=\"tokens-tab\" data-bs-toggle=\"tab\" data-bs-target=\"#tokens\" type=\"button\" role=\"tab\" aria-controls=\"tokens\" aria-selected=\"true\" b-o3q32a5g04>Tokens</button></li>");
        // Built with live calls instead of a markup literal because its click also runs
        // LoadAuditProfile, which fetches the auditor data; Bootstrap still switches panes through
        // data-bs-target.
        if (isAuditor)
        {
            builder.OpenElement(18, "li");
            builder.AddAttribute(19, "class", "nav-item");
            builder.AddAttribute(20, "role", "presentation");
            builder.AddAttribute(21, Scope);
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAuditProfile));
            builder.AddAttribute(24, "class", "nav-link");
            builder.AddAttribute(25, "id", "profile-tab");
            builder.AddAttribute(26, "data-bs-toggle", "tab");
            builder.AddAttribute(27, "data-bs-target", "#profile");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "role", "tab");
            builder.AddAttribute(30, "aria-controls", "profile");
            builder.AddAttribute(31, "aria-selected", "false");
            builder.AddAttribute(32, Scope);
            builder.AddContent(33, "Auditor");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddMarkupContent(34, "<li class=\"nav-item\" role=\"presentation\" b-o3q32a5g04><button class=\"nav-link\" id=\"contact-tab\" data-bs-toggle=\"tab\" data-bs-target=\"#api\" type=\"button\" role=\"tab\" aria-controls=\"api\" aria-selected=\"false\" b-o3q32a5g04>API</button></li>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\r\n\t");

        // Subscription tab
        builder.OpenElement(36, "div");
        // Starts with "show active", so this pane is visible on first load, matching the tab
        // button marked active above.
        builder.AddAttribute(37, "class", "row tab-pane fade show active");
        builder.AddAttribute(38, "id", "subscription");
        builder.AddAttribute(39, "role", "tabpanel");
        builder.AddAttribute(40, "aria-labelledby", "subscription-tab");
        builder.AddAttribute(41, Scope);
        builder.AddMarkupContent(42, "<div class=\"col col-12\" b-o3q32a5g04><h1 b-o3q32a5g04>Subscription</h1></div>\r\n\t\t");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "col col-12");
        builder.AddAttribute(45, Scope);
        // Three states: no profile shows Unknown; an active subscription shows the plan, renewal
        // and gasless toggle; anything else falls to the Free branch with the upgrade prompt.
        if (ProfileMetadata == null)
        {
            builder.AddMarkupContent(46, "<div b-o3q32a5g04><span class=\"badge badge-primary\" b-o3q32a5g04>Unknown</span></div>");
        }
        else if (ProfileMetadata.HasActiveSubscription())
        {
            builder.AddMarkupContent(47, "<div b-o3q32a5g04><span class=\"badge badge-primary\" b-o3q32a5g04>Active</span></div>\r\n\t\t\t\t");
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, Scope);
            builder.OpenElement(50, "span");
            builder.AddAttribute(51, Scope);
            builder.AddContent(52, "Plan: ");
            builder.AddContent(53, ProfileMetadata?.PlanName);
            builder.AddContent(54, " (renewal: ");
            // GetValueOrDefault turns a missing expiry into the DateTimeOffset default instead of
            // throwing. The date is shown as UTC, in the current culture's short date format.
            builder.AddContent(55, ProfileMetadata?.PlanExpiry.GetValueOrDefault().UtcDateTime.ToShortDateString());
            builder.AddContent(56, ")");
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n\r\n\t\t\t\t\t<br b-o3q32a5g04>\r\n\t\t\t\t\t");
            builder.OpenElement(58, "span");
            builder.AddAttribute(59, Scope);
            builder.AddContent(60, "AI credits: ");
            // The cast to object selects the AddContent overload that calls ToString, so a null
            // credit count renders as empty text.
            builder.AddContent(61, (object)ProfileMetadata?.AiCredits);
            builder.AddContent(62, "/mo");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(63, "\r\n\t\t\t\t");
            builder.OpenElement(64, "div");
            builder.AddAttribute(65, Scope);
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, Scope);
            builder.OpenElement(68, "a");
            builder.AddAttribute(69, "class", "btnSecondary");
            // The signed-in email is appended as the prefill query value; a null AuthResult or
            // null email appends nothing.
            builder.AddAttribute(70, "href", BillingPortalUrl + "?prefilled_email=" + AuthResult?.Email);
            builder.AddAttribute(71, Scope);
            builder.AddContent(72, "Manage subscription & billing");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(73, "<div b-o3q32a5g04><h2 b-o3q32a5g04>Gasless transactions</h2></div>");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, Scope);
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, Scope);
            // AaDisabled true reads as Disabled; a null profile or null flag counts as enabled.
            builder.AddContent(78, ProfileMetadata?.AaDisabled ?? false ? "Disabled" : "Enabled");
            builder.AddContent(79, " ");
            builder.AddMarkupContent(80, "<a href=\"https://academy.example/docs/gasless_transactions\" target=\"_blank\" b-o3q32a5g04>Learn more</a>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(81, "\r\n\t\t\t\t");
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, Scope);
            // The button always offers the opposite of the current state. When disabled it calls
            // UpdateGaslessDisabled(false), otherwise true; that handler re-reads the profile, so
            // the label and button flip once the event completes.
            if (ProfileMetadata?.AaDisabled ?? false)
            {
                builder.OpenElement(84, "span");
                builder.AddAttribute(85, Scope);
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "class", "btnSecondary");
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateGaslessDisabled(false)));
                builder.AddAttribute(89, Scope);
                builder.AddContent(90, "Turn ON gasless transactions");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, Scope);
                builder.OpenElement(93, "button");
                builder.AddAttribute(94, "class", "btnSecondary");
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => UpdateGaslessDisabled(true)));
                builder.AddAttribute(96, Scope);
                builder.AddContent(97, "Turn OFF gasless transactions");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // The free plan shows the workflow quota and a fixed Disabled gasless notice, with no
            // toggle.
            builder.AddMarkupContent(98, "<div b-o3q32a5g04><span class=\"badge badge-primary\" b-o3q32a5g04>Free</span></div>");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, Scope);
            builder.OpenElement(101, "span");
            builder.AddAttribute(102, Scope);
            builder.AddContent(103, "AI credits: ");
            builder.AddContent(104, (object)ProfileMetadata?.AiCredits);
            builder.AddContent(105, "/mo");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(106, "\r\n\t\t\t\t");
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, Scope);
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, Scope);
            builder.AddContent(111, "Workflow credits: ");
            builder.AddContent(112, (object)ProfileMetadata?.WorkflowQuota);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(113, "\r\n\t\t\t\t");
            builder.AddMarkupContent(114, "<div b-o3q32a5g04><h2 b-o3q32a5g04>Gasless transactions</h2></div>\r\n\t\t\t\t");
            builder.AddMarkupContent(115, "<div b-o3q32a5g04><span b-o3q32a5g04>Disabled <a href=\"https://academy.example/docs/gasless_transactions\" target=\"_blank\" b-o3q32a5g04>Learn more</a></span></div>\r\n\t\t\t\t");
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "whyupgrade");
            builder.AddAttribute(118, Scope);
            builder.AddMarkupContent(119, "<p b-o3q32a5g04>Upgrade now to get access to production deployments, more AI credits, gas-free execution, code extraction, live support and much more!</p>\r\n\t\t\t\t\t");
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "class", "btnPrimary");
            // Same upgrade entry point as the API tab's link; both calls pass null.
            builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SubscribeHandler.Subscribe(null); }));
            builder.AddAttribute(123, Scope);
            builder.AddContent(124, "Upgrade now");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Auditor tab
        if (isAuditor)
        {
            // Rendered without "show", so it stays hidden until its tab is clicked; the id
            // "profile" matches that tab's data-bs-target.
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "row tab-pane fade");
            builder.AddAttribute(127, "id", "profile");
            builder.AddAttribute(128, "role", "tabpanel");
            builder.AddAttribute(129, "aria-labelledby", "profile-tab");
            builder.AddAttribute(130, Scope);
            builder.AddMarkupContent(131, "<div class=\"col col-12\" b-o3q32a5g04><h2 b-o3q32a5g04>Auditor profile</h2></div>\r\n\t\t\t");
            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "col col-6 two-pane profileForm");
            builder.AddAttribute(134, Scope);
            // The form appears only after LoadAuditProfile has assigned Auditor.Auditor; until
            // then this half stays empty while the preview half still renders.
            if (Auditor?.Auditor != null)
            {
                builder.OpenComponent<EditForm>(135);
                // The form receives the page's EditContext rather than a Model, so
                // LoadAuditProfile can replace it with one built on the loaded auditor, and
                // SaveProfile validates through that same instance.
                builder.AddAttribute(136, "EditContext", EditContext);
                // Once OnSubmit is set, EditForm runs no validation of its own on submit;
                // validation happens explicitly in SaveProfile, which the Save button calls.
                builder.AddAttribute(137, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, () => { }));
                // The EditContext argument is ignored; the fragment is BuildAuditorForm, which
                // reads the page fields directly.
                builder.AddAttribute(138, "ChildContent", (RenderFragment<EditContext>)(context => BuildAuditorForm));
                builder.CloseComponent();
            }
            builder.CloseElement();
            // Numbering resumes at 411 because BuildAuditorForm and its helpers use 139–410 inside
            // the form.
            builder.AddMarkupContent(411, "\r\n\t\t\t");
            builder.OpenElement(412, "div");
            builder.AddAttribute(413, "class", "col col-6 two-pane");
            builder.AddAttribute(414, Scope);
            builder.AddMarkupContent(415, "<div b-o3q32a5g04><h2 b-o3q32a5g04>Preview</h2>\r\n\t\t\t\t\t<div class=\"underling\" b-o3q32a5g04>This is a preview with some dummy smart-contract data. Click on the profile to preview selection toggle</div></div>\r\n\t\t\t\t");
            builder.OpenElement(416, "div");
            builder.AddAttribute(417, Scope);
            // Preview card with a two-way SelectedAuditor binding; the change callback writes the
            // poster's selection back to the page field, which the AuditScope check below reads on
            // the next render.
            builder.OpenComponent<AuditorPoster>(418);
            builder.AddAttribute(419, "Auditor", Auditor);
            builder.AddAttribute(420, "SelectedAuditor", SelectedAuditor);
            builder.AddAttribute(421, "SelectedAuditorChanged", EventCallback.Factory.Create<AuditAndAuditor>(this, value => SelectedAuditor = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(422, "\r\n\t\t\t\t");
            builder.OpenElement(423, "div");
            builder.AddAttribute(424, "class", "auditscope");
            builder.AddAttribute(425, Scope);
            // The scope panel shows only while something is selected, so deselecting in the poster
            // hides it.
            if (SelectedAuditor != null)
            {
                builder.OpenComponent<AuditScope>(426);
                // AuditScope reports changes through PriceChanged, which re-renders this page so
                // the poster reflects the new scope.
                builder.AddAttribute(427, "ScopeChange", EventCallback.Factory.Create(this, PriceChanged));
                builder.AddAttribute(428, "Auditor", SelectedAuditor);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // API tab
        builder.OpenElement(429, "div");
        // The API pane; its id "api" matches the API tab's data-bs-target.
        builder.AddAttribute(430, "class", "row tab-pane fade");
        builder.AddAttribute(431, "id", "api");
        builder.AddAttribute(432, "role", "tabpanel");
        builder.AddAttribute(433, "aria-labelledby", "api-tab");
        builder.AddAttribute(434, Scope);
        builder.AddMarkupContent(435, "<div class=\"col col-12\" b-o3q32a5g04><h2 b-o3q32a5g04>Api keys</h2></div>\r\n\t\t");
        builder.AddMarkupContent(436, "<div class=\"col col-12\" b-o3q32a5g04><div class=\"frame111-frame127\" b-o3q32a5g04><img src=\"_content/Welrodex.Client.Lib/assets/icon_info.svg\" alt=\"24generalinfo2761953\" class=\"frame111-image24generalinfo\" b-o3q32a5g04>\r\n\t\t\t\t<span class=\"frame111-text10 smsm-Regular\" b-o3q32a5g04>\r\n\t\t\t\t\tWhen API key is generated it is shown <b b-o3q32a5g04>only once</b>. Please copy it immediately, it is not recoverable afterwards.\r\n\t\t\t\t</span></div></div>");
        // A lifted comparison: a null profile or null credits compares false, so those users see
        // the upgrade notice instead of keys.
        if (ProfileMetadata?.AiCredits > 0)
        {
            // Each iteration has its own loop variable, so every Revoke lambda captures its own
            // key. Each entry shows the key text followed by an ellipsis, and that same string is
            // passed back to Revoke.
            foreach (var key in Keys)
            {
                builder.OpenElement(437, "div");
                builder.AddAttribute(438, "class", "col col-6");
                builder.AddAttribute(439, Scope);
                builder.AddContent(440, key);
                builder.AddContent(441, "...");
                builder.CloseElement();
                builder.AddMarkupContent(442, "\r\n\t\t\t\t");
                builder.OpenElement(443, "div");
                builder.AddAttribute(444, "class", "col col-6");
                builder.AddAttribute(445, Scope);
                builder.OpenElement(446, "button");
                builder.AddAttribute(447, "class", "btnSecondary");
                builder.AddAttribute(448, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revoke(key)));
                builder.AddAttribute(449, Scope);
                builder.AddContent(450, "Revoke key");
                builder.CloseElement();
                builder.CloseElement();
            }
            // Shown only right after AddKey. The input sets value with no change binding, so edits
            // in the box are not written back and Copy always copies NewKey.
            if (!string.IsNullOrWhiteSpace(NewKey))
            {
                builder.OpenElement(451, "div");
                builder.AddAttribute(452, "class", "col col-6");
                builder.AddAttribute(453, Scope);
                builder.OpenElement(454, "input");
                builder.AddAttribute(455, "type", "text");
                builder.AddAttribute(456, "value", NewKey);
                builder.AddAttribute(457, Scope);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(458, "\r\n\t\t\t\t");
                builder.OpenElement(459, "div");
                builder.AddAttribute(460, "class", "col col-6");
                builder.AddAttribute(461, Scope);
                builder.OpenElement(462, "button");
                builder.AddAttribute(463, "class", "btnSecondary");
                builder.AddAttribute(464, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Copy));
                builder.AddAttribute(465, Scope);
                builder.AddContent(466, "Copy to clipboard");
                builder.CloseElement();
                // Set only by Copy after the clipboard write resolves.
                if (copyOk)
                {
                    builder.AddMarkupContent(467, "<span b-o3q32a5g04>Copied to clipboard!</span>");
                }
                builder.CloseElement();
            }
            builder.OpenElement(468, "div");
            builder.AddAttribute(469, "class", "col col-12");
            builder.AddAttribute(470, Scope);
            builder.OpenElement(471, "button");
            builder.AddAttribute(472, "class", "btnPrimary");
            // Generates a key through AddKey, which then refreshes the list above.
            builder.AddAttribute(473, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddKey));
            builder.AddAttribute(474, Scope);
            builder.AddContent(475, "Generate new API key");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(476, "\r\n\t\t\t");
            builder.AddMarkupContent(477, "<div class=\"col col-12\" b-o3q32a5g04><a href=\"https://academy.example/docs/api\" target=\"_blank\" b-o3q32a5g04>API usage documentation</a></div>");
        }
        else
        {
            builder.OpenElement(478, "div");
            builder.AddAttribute(479, "class", "row");
            builder.AddAttribute(480, Scope);
            builder.OpenElement(481, "div");
            builder.AddAttribute(482, "class", "col col-12");
            builder.AddAttribute(483, Scope);
            builder.AddMarkupContent(484, "<b b-o3q32a5g04>API access not enabled on current subscription.</b> Please ");
            builder.OpenElement(485, "b");
            builder.AddAttribute(486, Scope);
            builder.OpenElement(487, "a");
            builder.AddAttribute(488, "href", "javascript:void(0);");
            builder.AddAttribute(489, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { SubscribeHandler.Subscribe(null); }));
            builder.AddAttribute(490, Scope);
            builder.AddContent(491, "upgrade");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(492, " to Partner Agency plan.\r\n\t\t\t\t");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // Tokens tab
        builder.OpenElement(493, "div");
        // The Tokens pane; its id "tokens" matches the Tokens tab's data-bs-target.
        builder.AddAttribute(494, "class", "row tab-pane fade");
        builder.AddAttribute(495, "id", "tokens");
        builder.AddAttribute(496, "role", "tabpanel");
        builder.AddAttribute(497, "aria-labelledby", "tokens-tab");
        builder.AddAttribute(498, Scope);
        builder.AddMarkupContent(499, "<div class=\"col col-12\" b-o3q32a5g04><h1 b-o3q32a5g04>Tokens</h1></div>\r\n\t\t");
        builder.OpenComponent<TokenList>(500);
        builder.AddAttribute(501, "Tokens", Tokens);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the auditor edit form over Auditor.Auditor and is reached only when that object is
    /// non-null. Each helper call takes two sequence numbers, so the next literal skips one: the
    /// Name asterisk uses 146 and 147, then the markup uses 148.
    /// </summary>
    private void BuildAuditorForm(RenderTreeBuilder builder)
    {
        // Runs DataAnnotations rules and also walks into nested objects marked for complex-type
        // validation, which lets the per-add-on ValidationMessage entries below receive messages.
        builder.OpenComponent<ObjectGraphDataAnnotationsValidator>(139);
        builder.CloseComponent();
        builder.AddMarkupContent(140, "\r\n\t\t\t\t\t\t");

        // Display name
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, Scope);
        builder.OpenElement(143, "label");
        builder.AddAttribute(144, Scope);
        builder.AddContent(145, "Display name ");
        AddRequiredAsterisk(builder, 146, () => Auditor.Auditor.Name);
        builder.CloseElement();
        builder.AddMarkupContent(148, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 149, () => Auditor.Auditor.Name);
        builder.AddMarkupContent(151, "\r\n\t\t\t\t\t\t\t");
        // Name is the only field bound through InputText, which notifies the EditContext on change
        // and revalidates that field at once. The raw inputs below only set the property, so their
        // messages refresh on the next full Validate in SaveProfile.
        builder.OpenComponent<InputText>(152);
        builder.AddAttribute(153, "type", "text");
        builder.AddAttribute(154, "placeholder", "Your display name for the auditor profile");
        builder.AddAttribute(155, "Value", Auditor.Auditor.Name);
        builder.AddAttribute(156, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Auditor.Auditor.Name = value));
        // The expression tells InputText which model field it edits, so its change notification
        // and validation state target Auditor.Auditor.Name.
        builder.AddAttribute(157, "ValueExpression", (Expression<Func<string>>)(() => Auditor.Auditor.Name));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(158, "\r\n\t\t\t\t\t\t");

        // Description
        builder.OpenElement(159, "div");
        builder.AddAttribute(160, Scope);
        builder.OpenElement(161, "label");
        builder.AddAttribute(162, Scope);
        builder.AddContent(163, "Short description ");
        AddRequiredAsterisk(builder, 164, () => Auditor.Auditor.Description);
        builder.CloseElement();
        builder.AddMarkupContent(166, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 167, () => Auditor.Auditor.Description);
        builder.AddMarkupContent(169, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(170, "input");
        builder.AddAttribute(171, "type", "text");
        builder.AddAttribute(172, "placeholder", "Your short description");
        builder.AddAttribute(173, "value", BindConverter.FormatValue(Auditor.Auditor.Description));
        // The binder's setter writes straight into the auditor object; its third argument is the
        // current value the binder formats back.
        builder.AddAttribute(174, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Auditor.Auditor.Description = value, Auditor.Auditor.Description));
        // Declares that the onchange handler just added updates the value attribute, so the
        // renderer records the browser's edit and does not overwrite it on the next diff.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(175, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(176, "\r\n\t\t\t\t\t\t");

        // GitHub
        builder.OpenElement(177, "div");
        builder.AddAttribute(178, Scope);
        builder.OpenElement(179, "label");
        builder.AddAttribute(180, Scope);
        builder.AddContent(181, "GitHub ");
        AddRequiredAsterisk(builder, 182, () => Auditor.Auditor.GitHubProfile);
        builder.CloseElement();
        builder.AddMarkupContent(184, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 185, () => Auditor.Auditor.GitHubProfile);
        builder.AddMarkupContent(187, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(188, "input");
        builder.AddAttribute(189, "type", "text");
        builder.AddAttribute(190, "placeholder", "GitHub profile conducting the audits");
        builder.AddAttribute(191, "value", BindConverter.FormatValue(Auditor.Auditor.GitHubProfile));
        builder.AddAttribute(192, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Auditor.Auditor.GitHubProfile = value, Auditor.Auditor.GitHubProfile));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(193, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(194, "\r\n\t\t\t\t\t\t");

        // Website
        builder.OpenElement(195, "div");
        builder.AddAttribute(196, Scope);
        builder.OpenElement(197, "label");
        builder.AddAttribute(198, Scope);
        builder.AddContent(199, "Website ");
        AddRequiredAsterisk(builder, 200, () => Auditor.Auditor.Website);
        builder.CloseElement();
        builder.AddMarkupContent(202, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 203, () => Auditor.Auditor.Website);
        builder.AddMarkupContent(205, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(206, "input");
        builder.AddAttribute(207, "type", "text");
        builder.AddAttribute(208, "placeholder", "Your website. E.g. https://www.example.com");
        builder.AddAttribute(209, "value", BindConverter.FormatValue(Auditor.Auditor.Website));
        builder.AddAttribute(210, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Auditor.Auditor.Website = value, Auditor.Auditor.Website));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(211, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(212, "\r\n\t\t\t\t\t\t");

        // X profile
        builder.OpenElement(213, "div");
        builder.AddAttribute(214, Scope);
        // X.com has no required asterisk but still shows any validation message for its field.
        builder.AddMarkupContent(215, "<label b-o3q32a5g04>X.com</label>\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 216, () => Auditor.Auditor.XProfile);
        builder.AddMarkupContent(218, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(219, "input");
        builder.AddAttribute(220, "type", "text");
        builder.AddAttribute(221, "placeholder", "Your X (Twitter) handle. E.g. @Example");
        builder.AddAttribute(222, "value", BindConverter.FormatValue(Auditor.Auditor.XProfile));
        builder.AddAttribute(223, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => Auditor.Auditor.XProfile = value, Auditor.Auditor.XProfile));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(224, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(225, "\r\n\t\t\t\t\t\t");

        // Wallet address
        builder.OpenElement(226, "div");
        builder.AddAttribute(227, Scope);
        builder.OpenElement(228, "label");
        builder.AddAttribute(229, Scope);
        builder.AddContent(230, "Wallet address ");
        AddRequiredAsterisk(builder, 231, () => Auditor.Auditor.VerifiedAccount);
        builder.CloseElement();
        builder.AddMarkupContent(233, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 234, () => Auditor.Auditor.VerifiedAccount);
        builder.AddMarkupContent(236, "\r\n\t\t\t\t\t\t\t");
        // Clicking runs SetWallet, which connects the wallet and stores a verified account; the
        // label shows the formatted address once one is set.
        builder.OpenElement(237, "button");
        builder.AddAttribute(238, "class", "btnTertiary");
        builder.AddAttribute(239, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SetWallet));
        builder.AddAttribute(240, Scope);
        builder.AddContent(241, string.IsNullOrWhiteSpace(Auditor.Auditor.VerifiedAccount?.Account)
            ? "Set blockchain wallet address"
            : AddressProperty.FormatAddress(Auditor.Auditor.VerifiedAccount?.Account));
        builder.CloseElement();
        builder.AddMarkupContent(242, "\r\n\t\t\t\t\t\t\t");
        // The page passes itself as IWalletVisible and shares Chain as the wallet settings; the
        // reference capture fills the Wallet property that SetWallet uses.
        builder.OpenComponent<Ethereum>(243);
        builder.AddAttribute(244, "WalletVisible", this);
        builder.AddAttribute(245, "Wallet", Chain);
        builder.AddComponentReferenceCapture(246, component => Wallet = (Ethereum)component);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(247, "\r\n\t\t\t\t\t\t");

        // Logo
        builder.OpenElement(248, "div");
        builder.AddAttribute(249, Scope);
        builder.OpenElement(250, "label");
        builder.AddAttribute(251, Scope);
        builder.AddContent(252, "Logo ");
        AddRequiredAsterisk(builder, 253, () => Auditor.Auditor.Logo);
        builder.CloseElement();
        builder.AddMarkupContent(255, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 256, () => Auditor.Auditor.Logo);
        builder.AddMarkupContent(258, "\r\n\t\t\t\t\t\t\t");
        // Two-way binding on the Cid: whatever the upload reports through CidChanged becomes the
        // Logo value that is saved.
        builder.OpenComponent<FileUpload>(259);
        builder.AddAttribute(260, "Cid", Auditor.Auditor.Logo);
        builder.AddAttribute(261, "CidChanged", EventCallback.Factory.Create<string>(this, value => Auditor.Auditor.Logo = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(262, "\r\n\t\t\t\t\t\t");

        // Badge
        builder.OpenElement(263, "div");
        builder.AddAttribute(264, Scope);
        builder.AddMarkupContent(265, "<label b-o3q32a5g04>Audit Badge NFT image</label>\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 266, () => Auditor.Auditor.Badge);
        builder.AddMarkupContent(268, "\r\n\t\t\t\t\t\t\t");
        builder.OpenComponent<FileUpload>(269);
        builder.AddAttribute(270, "Cid", Auditor.Auditor.Badge);
        builder.AddAttribute(271, "CidChanged", EventCallback.Factory.Create<string>(this, value => Auditor.Auditor.Badge = value));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(272, "\r\n\t\t\t\t\t\t");

        // Total audits
        builder.OpenElement(273, "div");
        builder.AddAttribute(274, Scope);
        builder.OpenElement(275, "label");
        builder.AddAttribute(276, Scope);
        builder.AddContent(277, "Count of total audits conducted. Displayed with +, for example '500+'  ");
        AddRequiredAsterisk(builder, 278, () => Auditor.Auditor.CountTotal);
        builder.CloseElement();
        builder.AddMarkupContent(280, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 281, () => Auditor.Auditor.CountTotal);
        builder.AddMarkupContent(283, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(284, "input");
        builder.AddAttribute(285, "type", "number");
        // Number inputs exchange values with '.' as the decimal mark, so formatting and parsing
        // use the invariant culture instead of the user's.
        builder.AddAttribute(286, "value", BindConverter.FormatValue(Auditor.Auditor.CountTotal, CultureInfo.InvariantCulture));
        builder.AddAttribute(287, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Auditor.Auditor.CountTotal = value, Auditor.Auditor.CountTotal, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(288, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(289, "\r\n\t\t\t\t\t\t");

        // Queue hours
        builder.OpenElement(290, "div");
        builder.AddAttribute(291, Scope);
        builder.OpenElement(292, "label");
        builder.AddAttribute(293, Scope);
        builder.AddContent(294, "Work Queue time before new audit can be started. In hours, workday is 8 hours  ");
        AddRequiredAsterisk(builder, 295, () => Auditor.Auditor.QueueHours);
        builder.CloseElement();
        builder.AddMarkupContent(297, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 298, () => Auditor.Auditor.QueueHours);
        builder.AddMarkupContent(300, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(301, "input");
        builder.AddAttribute(302, "type", "number");
        builder.AddAttribute(303, "value", BindConverter.FormatValue(Auditor.Auditor.QueueHours, CultureInfo.InvariantCulture));
        builder.AddAttribute(304, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Auditor.Auditor.QueueHours = value, Auditor.Auditor.QueueHours, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(305, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(306, "\r\n\t\t\t\t\t\t");

        // Duration hours
        builder.OpenElement(307, "div");
        builder.AddAttribute(308, Scope);
        builder.OpenElement(309, "label");
        builder.AddAttribute(310, Scope);
        builder.AddContent(311, "Average time of an audit. In hours, workday is 8 hours  ");
        AddRequiredAsterisk(builder, 312, () => Auditor.Auditor.DurationHours);
        builder.CloseElement();
        builder.AddMarkupContent(314, "\r\n\t\t\t\t\t\t\t");
        AddValidationMessage(builder, 315, () => Auditor.Auditor.DurationHours);
        builder.AddMarkupContent(317, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(318, "input");
        builder.AddAttribute(319, "type", "number");
        builder.AddAttribute(320, "value", BindConverter.FormatValue(Auditor.Auditor.DurationHours, CultureInfo.InvariantCulture));
        builder.AddAttribute(321, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => Auditor.Auditor.DurationHours = value, Auditor.Auditor.DurationHours, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(322, Scope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(323, "\r\n\t\t\t\t\t\t");

        // Add-ons
        builder.AddMarkupContent(324, "<h3 b-o3q32a5g04>Add-ons</h3>");
        // The column header row appears only when at least one add-on exists.
        if (Auditor.Auditor.AddOns.Any())
        {
            builder.AddMarkupContent(325, "<div class=\"row addonrow\" b-o3q32a5g04><div class=\"col col-3\" b-o3q32a5g04><label b-o3q32a5g04>Name <span style=\"color:red\" b-o3q32a5g04>*</span></label></div>\r\n\t\t\t\t\t\t\t\t<div class=\"col col-2\" b-o3q32a5g04><label b-o3q32a5g04>Required</label></div>\r\n\t\t\t\t\t\t\t\t<div class=\"col col-2\" b-o3q32a5g04><label b-o3q32a5g04>Recommended</label></div>\r\n\t\t\t\t\t\t\t\t<div class=\"col col-2\" b-o3q32a5g04><label b-o3q32a5g04>% Price</label></div>\r\n\t\t\t\t\t\t\t\t<div class=\"col col-2\" b-o3q32a5g04><label b-o3q32a5g04>Price</label></div></div>");
        }
        // Each iteration captures its own addOn, so every input, checkbox and remove button edits
        // its own item. The Remove call runs later in a click handler, not during this
        // enumeration.
        foreach (var addOn in Auditor.Auditor.AddOns)
        {
            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", "row addonrow");
            builder.AddAttribute(328, Scope);

            builder.OpenElement(329, "div");
            builder.AddAttribute(330, "class", "col col-3");
            builder.AddAttribute(331, Scope);
            AddValidationMessage(builder, 332, () => addOn.Name);
            builder.AddMarkupContent(334, "\r\n\t\t\t\t\t\t\t\t\t");
            builder.OpenElement(335, "input");
            builder.AddAttribute(336, "type", "text");
            builder.AddAttribute(337, "class", "inputSm");
            builder.AddAttribute(338, "value", BindConverter.FormatValue(addOn.Name));
            builder.AddAttribute(339, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => addOn.Name = value, addOn.Name));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(340, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(341, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(342, "div");
            builder.AddAttribute(343, "class", "col col-2");
            builder.AddAttribute(344, Scope);
            builder.OpenComponent<Welrodex.Lib.Shared.Checkbox>(345);
            builder.AddAttribute(346, "Small", true);
            builder.AddAttribute(347, "IsChecked", addOn.IsMandatory);
            builder.AddAttribute(348, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => addOn.IsMandatory = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(349, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(350, "div");
            builder.AddAttribute(351, "class", "col col-2");
            builder.AddAttribute(352, Scope);
            builder.OpenComponent<Welrodex.Lib.Shared.Checkbox>(353);
            builder.AddAttribute(354, "Small", true);
            builder.AddAttribute(355, "IsChecked", addOn.IsRecommended);
            builder.AddAttribute(356, "IsCheckedChanged", EventCallback.Factory.Create<bool>(this, value => addOn.IsRecommended = value));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(357, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(358, "div");
            builder.AddAttribute(359, "class", "col col-2");
            builder.AddAttribute(360, Scope);
            // With the invariant culture, 12.5 is written as 12.5 even under a culture that uses a
            // comma decimal mark; an emptied box binds null to this nullable field.
            AddValidationMessage(builder, 361, () => addOn.Percentage);
            builder.AddMarkupContent(363, "\r\n\t\t\t\t\t\t\t\t\t");
            builder.OpenElement(364, "input");
            builder.AddAttribute(365, "type", "number");
            builder.AddAttribute(366, "class", "inputSm");
            builder.AddAttribute(367, "value", BindConverter.FormatValue(addOn.Percentage, CultureInfo.InvariantCulture));
            builder.AddAttribute(368, "onchange", EventCallback.Factory.CreateBinder(this, (decimal? value) => addOn.Percentage = value, addOn.Percentage, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(369, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(370, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(371, "div");
            builder.AddAttribute(372, "class", "col col-2");
            builder.AddAttribute(373, Scope);
            AddValidationMessage(builder, 374, () => addOn.Cost);
            builder.AddMarkupContent(376, "\r\n\t\t\t\t\t\t\t\t\t");
            builder.OpenElement(377, "input");
            builder.AddAttribute(378, "type", "number");
            builder.AddAttribute(379, "class", "inputSm");
            builder.AddAttribute(380, "value", BindConverter.FormatValue(addOn.Cost, CultureInfo.InvariantCulture));
            builder.AddAttribute(381, "onchange", EventCallback.Factory.CreateBinder(this, (decimal? value) => addOn.Cost = value, addOn.Cost, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(382, Scope);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(383, "\r\n\t\t\t\t\t\t\t\t");

            builder.OpenElement(384, "div");
            builder.AddAttribute(385, "class", "col col-1");
            builder.AddAttribute(386, Scope);
            builder.OpenElement(387, "button");
            builder.AddAttribute(388, "class", "btnTertiary btnSmall likeAButton removeButton");
            builder.AddAttribute(389, "style", "color:red;position:absolute;");
            // Removes by reference, so only the clicked row's object leaves the list and the next
            // render drops its row.
            builder.AddAttribute(390, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Auditor.Auditor.AddOns.Remove(addOn); }));
            builder.AddAttribute(391, Scope);
            builder.AddContent(392, "X");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.OpenElement(393, "div");
        builder.AddAttribute(394, Scope);
        builder.OpenElement(395, "button");
        builder.AddAttribute(396, "class", "btnTertiary");
        // Appends a blank AuditItem, shown as an empty row; the header marks Name as required.
        builder.AddAttribute(397, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Auditor.Auditor.AddOns.Add(new AuditItem()); }));
        builder.AddAttribute(398, Scope);
        builder.AddContent(399, "+ Add new add-on");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(400, "\r\n\r\n\t\t\t\t\t\t");

        // Save
        builder.OpenElement(401, "div");
        // The summary lists every current message, including those from nested add-ons, next to
        // the Save button.
        builder.AddAttribute(402, Scope);
        builder.OpenComponent<ValidationSummary>(403);
        builder.CloseComponent();
        builder.AddMarkupContent(404, "\r\n\t\t\t\t\t\t\t");
        builder.OpenElement(405, "button");
        builder.AddAttribute(406, "class", "btnPrimary");
        builder.AddAttribute(407, "type", "submit");
        // The button's type is submit, so a click also fires the form's empty OnSubmit; the real
        // work is SaveProfile on this onclick.
        builder.AddAttribute(408, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveProfile));
        builder.AddAttribute(409, Scope);
        builder.AddContent(410, "Save profile");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Emits a RequiredAsterisk bound to the field expression. It uses sequence and sequence + 1,
    /// so the caller's next number must be at least sequence + 2; TValue is inferred from the
    /// expression, for example int for CountTotal.
    /// </summary>
    private static void AddRequiredAsterisk<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<RequiredAsterisk<TValue>>(sequence);
        builder.AddAttribute(sequence + 1, "For", field);
        builder.CloseComponent();
    }

    /// <summary>
    /// Emits a ValidationMessage for the field expression with the same two-number sequence rule as
    /// AddRequiredAsterisk, so messages follow the EditContext passed to the form.
    /// </summary>
    private static void AddValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddAttribute(sequence + 1, "For", field);
        builder.CloseComponent();
    }

    /// <summary>
    /// Connects the browser wallet and stores a verified account on the auditor. It depends on
    /// Wallet having been captured by an earlier render of the form.
    /// </summary>
    private async Task SetWallet()
    {
        // The flow is resolved from Chain, so the selected chain is forced to Eth before
        // initialising.
        if (Chain.SelectedChain != Blockchain.Ethereum)
        {
            Chain.SelectedChain = Blockchain.Ethereum;
        }
        await Wallet.TryInitialize();
        // If the connection fails, it returns without touching VerifiedAccount, so an existing
        // address stays in place.
        if (!Wallet.IsConnected)
        {
            return;
        }

        // The message text embeds the current Unix time in milliseconds, so requests made at
        // different moments carry different text.
        Auditor.Auditor.VerifiedAccount = await ServiceProvider.GetFlow(Chain)
            .GetVerifiedAccount($"Welrodex Audit Agency {DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}", Wallet);
    }

    /// <summary>
    /// Order matters: the profile, token and key calls all need AuthResult, and Keys is assigned
    /// last of the four, so the render gate opens only after the profile and tokens are in place.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Built on the placeholder wrapper so the field is never null before the Auditor tab
        // loads; LoadAuditProfile replaces it.
        EditContext = new EditContext(Auditor);
        NewKey = null;
        AuthResult = await AuthenticationStateProvider.Authenticate();
        ProfileMetadata = await AuthenticationStateProvider.GetProfile(AuthResult);
        Tokens = await Client.GetTokenList(AuthResult);
        Keys = await Client.GetApiKeys(AuthResult);
        // Fills the Audit half of the wrapper with mock data for the preview; the editable profile
        // is loaded separately.
        Auditor.Audit = Client.GetMockAudit(300, 5, 5, 1);
    }

    [Inject]
    private IServiceProvider ServiceProvider { get; set; }
    
    [Inject]
    private SubscribeHandler SubscribeHandler { get; set; }
    
    [Inject]
    private IJSRuntime JsRuntime { get; set; }
    
    [Inject]
    private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    private ServiceClient Client { get; set; }
    
    /// <summary>
    /// Asks for confirmation, revokes the key on the server, then reloads the list so the revoked
    /// entry disappears.
    /// </summary>
    private async Task Revoke(string key)
    {
        // The browser's confirm dialog returns false on cancel, which leaves everything untouched.
        if (!await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure you wish to revoke a key?"))
        {
            return;
        }

        // The once-shown new key is cleared on any revoke, even of a different key.
        NewKey = null;
        await Client.RevokeKey(AuthResult, key);
        Keys = await Client.GetApiKeys(AuthResult);
    }
    
    /// <summary>
    /// Generates the key, then reloads the list so the new key is listed too.
    /// </summary>
    private async Task AddKey()
    {
        NewKey = await Client.GenerateKey(AuthResult);
        copyOk = false;
        Keys = await Client.GetApiKeys(AuthResult);
    }

    private async Task Copy()
    {
        // If the clipboard write is rejected, the JS interop call throws and copyOk stays false.
        await JsRuntime.InvokeVoidAsync("navigator.clipboard.writeText", NewKey);
        copyOk = true;
    }

    private bool copyOk = false;

    private AuthenticationResult AuthResult;
    private ProfileMetadata ProfileMetadata;

    /// <summary>
    /// The page hands itself to the Ethereum component as IWalletVisible and reports false here.
    /// </summary>
    public bool WalletVisible => false;

    public event Action<bool> WalletVisibleChanged;

    /// <summary>
    /// Wrapper passed whole to AuditorPoster. Audit holds the preview mock set in
    /// OnInitializedAsync, and Auditor holds the editable profile, which is assigned only by
    /// LoadAuditProfile.
    /// </summary>
    private AuditAndAuditor Auditor = new AuditAndAuditor();

    /// <summary>
    /// Runs on each click of the Auditor tab. Every click reloads the profile and replaces the
    /// form's model, discarding unsaved edits.
    /// </summary>
    private async Task LoadAuditProfile()
    {
        await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Please wait...");
        try
        {
            // The EditContext is rebuilt on the newly loaded object so validation and field state
            // follow that instance and not the previous one.
            Auditor.Auditor = await Client.GetAuditor(AuthResult);
            EditContext = new EditContext(Auditor.Auditor);
            // Selecting the loaded wrapper makes the AuditScope preview appear immediately.
            SelectedAuditor = Auditor;
        }
        catch (Exception e)
        {
            // The message ends the spinner; on failure, Auditor.Auditor, EditContext and
            // SelectedAuditor keep their previous values.
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
            return;
        }

        HideSpinner();
    }

    /// <summary>
    /// Not awaited: the caller returns at once, and about 500 ms later the modals are closed
    /// through JS interop.
    /// </summary>
    private void HideSpinner()
    {
        Task.Run(async () =>
        {
            await Task.Delay(500);
            await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
        });
    }

    /// <summary>
    /// Starts on the placeholder wrapper and is replaced with one built on the loaded auditor in
    /// LoadAuditProfile.
    /// </summary>
    private EditContext EditContext;

    /// <summary>
    /// Validates the whole form first, then saves with a spinner; an invalid form returns before
    /// the spinner is shown.
    /// </summary>
    private async Task SaveProfile()
    {
        // Validate runs every registered rule and fills the messages and the summary, including
        // fields bound through raw inputs.
        if (!EditContext.Validate())
        {
            return;
        }

        await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Saving...");
        try
        {
            await Client.SaveAuditor(Auditor.Auditor);
        }
        catch (Exception e)
        {
            // The message ends the spinner.
            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
            return;
        }
        HideSpinner();
    }

    /// <summary>
    /// Lets AuditScope changes re-render this page, so the poster and scope stay in sync.
    /// </summary>
    private void PriceChanged()
    {
        StateHasChanged();
    }

    /// <summary>
    /// Sends the flag, then re-reads the profile so AaDisabled, and with it the button label,
    /// reflects the stored state.
    /// </summary>
    private async Task UpdateGaslessDisabled(bool disableAa)
    {
        await AuthenticationStateProvider.DisableAa(disableAa);
        ProfileMetadata = await AuthenticationStateProvider.GetProfile(AuthResult);
    }
}
