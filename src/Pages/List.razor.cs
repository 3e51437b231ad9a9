/*
 * Renders the signed-in landing page that lists the user's smart-contract workflows, dApp groups
 * and tokens, the public gallery and the user's audits, and offers ways to create new ones from an
 * AI prompt, a pasted spec or a wizard. OnInitializedAsync restores the tab filter from session
 * storage, authenticates, and fills the workflow, group, audit and token fields that
 * BuildRenderTree reads; until _filter is set only the page title renders. The gallery arrays and
 * the tag list stay unset until a gallery tab is clicked, which calls LoadGallery with the
 * _authState kept from initialization. Filter clicks go through UpdateFilter, which changes
 * _filter and writes it back under the session key it was read from. The two modals bind their
 * textareas to fields that ProcessAiPrompt and FromClipboard turn into a saved WorkflowMetadata
 * before opening it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.SessionStorage;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Authentication;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using CollectionExtensions = Welrodex.Client.Lib.Helpers.CollectionExtensions;

namespace Welrodex.Client.Lib.Pages
{
    [Route("/")]
    [Authorize]
    [Layout(typeof(MainLayout))]
    public class List : ComponentBase
    {
        [Inject] private ISessionStorageService SessionStorage { get; set; }
        [Inject] private IJSRuntime JsRuntime { get; set; }
        /// <summary>
        /// Authenticate is called once during initialization and again on every AI prompt, so
        /// ProcessAiPrompt does not rely on the _authState captured at startup.
        /// </summary>
        [Inject] private Web3AuthenticationStateProvider AuthenticationStateProvider { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        /// <summary>
        /// Every list on the page, and every save, goes through this client.
        /// </summary>
        [Inject] private ServiceClient Client { get; set; }

        /// <summary>
        /// Sorted by Project in OnInitializedAsync; CreateDapp and SelectAudit also read it, so it
        /// must be filled before either can find anything.
        /// </summary>
        private WorkflowMetadata[] _myWorkflows;
        /// <summary>
        /// Stays null until LoadGallery runs, which happens only when the user clicks the Audited
        /// templates or Examples tab.
        /// </summary>
        private WorkflowMetadata[] _gallery;
        private WorkflowGroupMetadata[] _myGroups;
        private WorkflowGroupMetadata[] _groupGallery;
        private bool _authenticated;
        private string fromClipboardSpec;
        /// <summary>
        /// Null until OnInitializedAsync restores or creates it, and BuildRenderTree renders
        /// nothing but the title while it is null; it is saved back to session storage after each
        /// change.
        /// </summary>
        private IndexFilter _filter;
        /// <summary>
        /// Distinct, non-blank tags from the gallery, filled by LoadGallery and read by the
        /// Examples tab's tag buttons.
        /// </summary>
        private IList<string> _tags;
        /// <summary>
        /// Two-way bound to the AI prompt textarea; only its value at the moment Generate is
        /// clicked is sent.
        /// </summary>
        private string _aiPrompt;
        private TokenMetadata[] _myTokens;
        /// <summary>
        /// False shows at most five tag buttons plus a "show more..." link; true shows them all.
        /// </summary>
        private bool _allTags;
        /// <summary>
        /// Kept from OnInitializedAsync so that LoadGallery can reuse it without authenticating
        /// again.
        /// </summary>
        private AuthenticationResult _authState;
        private WorkflowMetadata[] _auditedGallery;
        /// <summary>
        /// Null when loading audits failed for lack of an access token; the Audits tab is hidden
        /// while it is null or empty.
        /// </summary>
        private IList<AuditAndAuditor> _audits;
        private AuditAndAuditor _selectedAudit;
        /// <summary>
        /// Looked up in _myWorkflows when an audit is selected, so it is null whenever the audited
        /// workflow is not one of the user's own.
        /// </summary>
        private WorkflowMetadata _selectedAuditWorkflow;

        /// <summary>
        /// The integer first argument of each builder call is a fixed sequence position that
        /// Blazor's diff uses to match frames between renders, so each call site keeps its number
        /// even inside loops and branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "List of flows");
            }
            ));
            __builder.CloseComponent();

            // Stops after the page title until the filter is restored, because the tab markup
            // below reads _filter.
            if (_filter == null)
            {
                return;
            }

            __builder.OpenElement(3, "section");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "headerAndButton");
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "row");
            // This button and the plain markup links below open Bootstrap modals through
            // data-bs-target, so the ids they name must match the modal ids set near the end of
            // this method.
            __builder.AddMarkupContent(11, "<div class=\"btnPrimary likeAButton col col-auto\" data-bs-toggle=\"modal\" data-bs-target=\"#generateModal\"><span class=\"smsm-Semibold\">New smart-contract</span></div>");
            // The "New..." popover menu appears only for an authenticated user; anonymous users
            // get only the smart-contract button.
            if (_authenticated)
            {
                // MyLib.ShowPopOver is handed the id 'popover111', which must equal the id given
                // to the popover div just below.
                __builder.AddMarkupContent(12, "<div class=\"btnTertiary likeAButton col col-auto\" onclick=\"MyLib.ShowPopOver(this, \'popover111\')\">\r\n\t\t\t\t\tNew...\r\n\t\t\t\t</div>");
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "popover hide bs-popover-bottom");
                __builder.AddAttribute(15, "role", "tooltip");
                __builder.AddAttribute(16, "id", "popover111");
                __builder.AddAttribute(17, "style", "display:none");
                __builder.AddMarkupContent(19, "<div class=\"popover-arrow\" style></div>\r\n\t\t\t\t\t");
                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "popover-body");
                __builder.AddMarkupContent(23, "<p><a href=\"javascript:void(0);\" data-bs-toggle=\"modal\" data-bs-target=\"#generateModal\">Smart-contract</a>\r\n\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t<span class=\"underling\">Use AI prompt or a wizard to create a custom smart contract workflow.</span></p>\r\n\t\t\t\t\t\t");
                __builder.AddMarkupContent(24, "<p><a href=\"javascript:void(0);\" data-bs-toggle=\"modal\" data-bs-target=\"#exampleModal\">Import flow</a>\r\n\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t<span class=\"underling\">Paste Welrodex Spec to create a new smart-contract.</span></p>\r\n\t\t\t\t\t\t");
                __builder.OpenElement(25, "p");
                __builder.OpenElement(27, "a");
                __builder.AddAttribute(28, "href", "javascript:void(0);");
                // CreateDapp refuses to navigate when the user's workflow list is known to be
                // empty.
                __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateDapp()));
                __builder.AddContent(31, "New dApp");
                __builder.CloseElement();
                __builder.AddMarkupContent(32, "\r\n\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t");
                __builder.AddMarkupContent(33, "<span class=\"underling\">Create n web app from a group of smart-contracts.</span>");
                __builder.CloseElement();
                __builder.AddMarkupContent(34, "\r\n\t\t\t\t\t\t");
                __builder.AddMarkupContent(35, "<p><a href=\"/token\">New Token/Coin</a>\r\n\t\t\t\t\t\t\t<br>\r\n\t\t\t\t\t\t\t<span class=\"underling\">Create a new ERC20 token to use it then in a workflow.</span></p>");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(36, "\r\n\t\t\r\n\t\t");
            __builder.OpenElement(37, "ul");
            __builder.AddAttribute(38, "class", "nav nav-tabs");
            __builder.AddAttribute(39, "id", "myTab");
            __builder.AddAttribute(40, "role", "tablist");
            __builder.OpenElement(42, "li");
            __builder.AddAttribute(43, "class", "nav-item");
            __builder.AddAttribute(44, "role", "presentation");
            __builder.OpenElement(46, "button");
            __builder.AddAttribute(47, "class", "nav-link active");
            __builder.AddAttribute(48, "id", "home-tab");
            __builder.AddAttribute(49, "data-bs-toggle", "tab");
            __builder.AddAttribute(50, "data-bs-target", "#home");
            __builder.AddAttribute(51, "type", "button");
            __builder.AddAttribute(52, "role", "tab");
            __builder.AddAttribute(53, "aria-controls", "home");
            __builder.AddAttribute(54, "aria-selected", "true");
            __builder.AddContent(56, "My projects ");
            __builder.OpenElement(57, "span");
            __builder.AddAttribute(58, "class", "badge onlyBig");
            // Nullable addition: if any of the three arrays is null the sum is null and the badge
            // shows nothing; with 2 groups, 1 token and 3 workflows it shows 6.
            __builder.AddContent(60, _myGroups?.Length + _myTokens?.Length + _myWorkflows?.Length);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(61, "\r\n\t\t\t");
            __builder.OpenElement(62, "li");
            __builder.AddAttribute(63, "class", "nav-item");
            __builder.AddAttribute(64, "role", "presentation");
            __builder.OpenElement(66, "button");
            // Each click reloads the gallery from the server; there is no caching between clicks.
            __builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await LoadGallery()));
            __builder.AddAttribute(68, "class", "nav-link");
            __builder.AddAttribute(69, "id", "profile-tab");
            __builder.AddAttribute(70, "data-bs-toggle", "tab");
            __builder.AddAttribute(71, "data-bs-target", "#profile");
            __builder.AddAttribute(72, "type", "button");
            __builder.AddAttribute(73, "role", "tab");
            __builder.AddAttribute(74, "aria-controls", "profile");
            __builder.AddAttribute(75, "aria-selected", "false");
            __builder.AddContent(77, "Audited templates ");
            __builder.OpenElement(78, "span");
            __builder.AddAttribute(79, "class", "badge onlyBig");
            // Shows the audited subset that LoadGallery derives from the same gallery request, so
            // it is empty until either gallery tab has been clicked.
            __builder.AddContent(81, _auditedGallery?.Length);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(82, "\r\n\t\t\t");
            __builder.OpenElement(83, "li");
            __builder.AddAttribute(84, "class", "nav-item");
            __builder.AddAttribute(85, "role", "presentation");
            __builder.OpenElement(87, "button");
            // Shares LoadGallery with the Audited templates tab, so clicking either tab fills both
            // panes.
            __builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await LoadGallery()));
            __builder.AddAttribute(89, "class", "nav-link");
            __builder.AddAttribute(90, "id", "contact-tab");
            __builder.AddAttribute(91, "data-bs-toggle", "tab");
            __builder.AddAttribute(92, "data-bs-target", "#contact");
            __builder.AddAttribute(93, "type", "button");
            __builder.AddAttribute(94, "role", "tab");
            __builder.AddAttribute(95, "aria-controls", "contact");
            __builder.AddAttribute(96, "aria-selected", "false");
            __builder.AddContent(98, "Examples ");
            __builder.OpenElement(99, "span");
            __builder.AddAttribute(100, "class", "badge onlyBig");
            // Same nullable sum as the My projects badge: 4 public groups and 10 gallery workflows
            // give 14, and a null array leaves the badge empty.
            __builder.AddContent(102, _groupGallery?.Length + _gallery?.Length);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // GetValueOrDefault turns a null _audits into false, so the tab is left out both
            // before audits load and when loading them failed.
            if ((_audits?.Any()).GetValueOrDefault())
            {
                __builder.OpenElement(103, "li");
                __builder.AddAttribute(104, "class", "nav-item");
                __builder.AddAttribute(105, "role", "presentation");
                __builder.OpenElement(107, "button");
                __builder.AddAttribute(108, "class", "nav-link");
                __builder.AddAttribute(109, "id", "audits-tab");
                __builder.AddAttribute(110, "data-bs-toggle", "tab");
                __builder.AddAttribute(111, "data-bs-target", "#audits");
                __builder.AddAttribute(112, "type", "button");
                __builder.AddAttribute(113, "role", "tab");
                __builder.AddAttribute(114, "aria-controls", "audits");
                __builder.AddAttribute(115, "aria-selected", "false");
                __builder.AddContent(117, "Audits ");
                __builder.OpenElement(118, "span");
                __builder.AddAttribute(119, "class", "badge onlyBig");
                // Safe to read Count here because the condition above has already ruled out null.
                __builder.AddContent(121, _audits.Count);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(122, "\r\n\t\t");
            __builder.OpenElement(123, "div");
            __builder.AddAttribute(124, "class", "col col-12");
            __builder.OpenElement(126, "div");
            __builder.AddAttribute(127, "class", "tab-content");
            __builder.AddAttribute(128, "id", "myTabContent");
            __builder.OpenElement(130, "div");
            __builder.AddAttribute(131, "class", "tab-pane fade show active");
            __builder.AddAttribute(132, "id", "home");
            __builder.AddAttribute(133, "role", "tabpanel");
            __builder.AddAttribute(134, "aria-labelledby", "home-tab");

            // With both arrays null this branch is skipped and the check below is made.
            if (_myWorkflows == null && _myGroups != null)
            {
                __builder.AddMarkupContent(136, "<p><em>Loading...</em></p>");
            }
            else if ((_myWorkflows?.Length + _myGroups?.Length + _myTokens?.Length) == 0)
            {
                __builder.AddMarkupContent(137, "<p>No projects yet! <a href data-bs-toggle=\"modal\" data-bs-target=\"#generateModal\">Create a new smart contract</a></p>");
            }
            else
            {
                __builder.OpenElement(138, "div");
                __builder.AddAttribute(139, "class", "row filters");
                __builder.AddMarkupContent(141, "<div class=\"col col-auto\"><span>Projects:</span></div>\r\n\t\t\t\t\t\t\t");
                __builder.OpenElement(142, "div");
                // Each project-type button gets the "active" class while its filter flag is on.
                __builder.AddAttribute(143, "class", "likeAButton col col-auto " + (_filter.ShowWorkflows ? "active" : string.Empty));
                // UpdateFilter flips the flag and then stores the whole filter in session storage,
                // so the choice survives a reload within the session.
                __builder.AddAttribute(144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await UpdateFilter(() => _filter.ShowWorkflows = !_filter.ShowWorkflows)));
                __builder.AddContent(146, "Smart-contracts");
                __builder.CloseElement();
                __builder.AddMarkupContent(147, "\r\n\t\t\t\t\t\t\t");
                __builder.OpenElement(148, "div");
                __builder.AddAttribute(149, "class", "likeAButton col col-auto " + (_filter.ShowDapps ? "active" : string.Empty));
                __builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await UpdateFilter(() => _filter.ShowDapps = !_filter.ShowDapps)));
                __builder.AddContent(152, "dApps");
                __builder.CloseElement();
                __builder.AddMarkupContent(153, "\r\n\t\t\t\t\t\t\t");
                __builder.OpenElement(154, "div");
                __builder.AddAttribute(155, "class", "likeAButton col col-auto " + (_filter.ShowTokens ? "active" : string.Empty));
                __builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await UpdateFilter(() => _filter.ShowTokens = !_filter.ShowTokens)));
                __builder.AddContent(158, "Tokens");
                __builder.CloseElement();
                __builder.CloseElement();

                // Tokens, then dApps, then smart contracts are rendered in this order, each only
                // while its filter flag is set; turning all three off leaves the pane with the
                // filter buttons only.
                if (_filter.ShowTokens)
                {
                    __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.TokenList>(159);
                    __builder.AddAttribute(160, "Tokens", _myTokens);
                    __builder.CloseComponent();
                }
                if (_filter.ShowDapps)
                {
                    __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.WorkflowGroupList>(161);
                    __builder.AddAttribute(162, "WorkflowGroups", _myGroups);
                    __builder.CloseComponent();
                }
                if (_filter.ShowWorkflows)
                {
                    __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.WorkflowList>(163);
                    __builder.AddAttribute(164, "Workflows", _myWorkflows);
                    __builder.CloseComponent();
                }
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(165, "\r\n\t\t\t\t");
            __builder.OpenElement(166, "div");
            __builder.AddAttribute(167, "class", "tab-pane fade");
            __builder.AddAttribute(168, "id", "profile");
            __builder.AddAttribute(169, "role", "tabpanel");
            __builder.AddAttribute(170, "aria-labelledby", "profile-tab");

            // Same conditions as the Examples pane below, so both panes change state together once
            // LoadGallery fills the gallery.
            if (_gallery == null && _groupGallery != null)
            {
                __builder.AddMarkupContent(172, "<p><em>Loading...</em></p>");
            }
            else if ((_gallery?.Length + _groupGallery?.Length) == 0)
            {
                __builder.AddMarkupContent(173, "<p>None</p>");
            }
            else
            {
                __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.WorkflowList>(174);
                // The list receives the audited subset, not the whole gallery, and gets no tag
                // filter.
                __builder.AddAttribute(175, "Workflows", _auditedGallery);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(176, "\r\n\t\t\t\t");
            __builder.OpenElement(177, "div");
            __builder.AddAttribute(178, "class", "tab-pane fade");
            __builder.AddAttribute(179, "id", "contact");
            __builder.AddAttribute(180, "role", "tabpanel");
            __builder.AddAttribute(181, "aria-labelledby", "contact-tab");

            if (_gallery == null && _groupGallery != null)
            {
                __builder.AddMarkupContent(183, "<p><em>Loading...</em></p>");
            }
            else if ((_gallery?.Length + _groupGallery?.Length) == 0)
            {
                __builder.AddMarkupContent(184, "<p>None</p>");
            }
            else
            {
                __builder.OpenElement(185, "div");
                __builder.AddAttribute(186, "class", "row filters");
                __builder.AddMarkupContent(188, "<div class=\"col col-auto\"><span>Tags:</span></div>\r\n\t\t\t\t\t\t\t");
                __builder.OpenElement(189, "div");
                // "Any" is active while no tag is selected; clicking it clears the selection
                // instead of toggling.
                __builder.AddAttribute(190, "class", "likeAButton col col-auto " + (!_filter.Tags.Any() ? "active" : string.Empty));
                __builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await UpdateFilter(() => _filter.Tags.Clear())));
                __builder.AddContent(193, "Any");
                __builder.CloseElement();

                // Take caps the buttons at five while _allTags is false; with 12 tags, 5 buttons
                // and the "show more..." link show, and after the link is clicked all 12 show.
                foreach (var tag in _tags.Take(_allTags ? int.MaxValue : 5))
                {
                    __builder.OpenElement(194, "div");
                    __builder.AddAttribute(195, "class", "likeAButton col col-auto " + (_filter.Tags.Contains(tag) ? "active" : string.Empty));
                    // Each iteration gets its own foreach variable, so every button's handler
                    // toggles its own tag rather than the last one in the loop.
                    __builder.AddAttribute(196, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await UpdateFilter(() => _filter.Tags.Toggle(tag))));
                    __builder.AddContent(198, tag);
                    __builder.CloseElement();
                }

                // The link disappears once all tags are shown, and nothing offers to collapse the
                // list again.
                if (!_allTags)
                {
                    __builder.OpenElement(199, "div");
                    __builder.AddAttribute(200, "class", "col col-auto");
                    __builder.OpenElement(202, "a");
                    __builder.AddAttribute(203, "href", "");
                    __builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AllTags()));
                    __builder.AddContent(206, "show more...");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(207, "\r\n\t\t\t\t\t\t");
                __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.WorkflowGroupList>(208);
                __builder.AddAttribute(209, "WorkflowGroups", _groupGallery);
                // Both example lists receive the same selected-tag collection, so one click on a
                // tag button affects groups and workflows alike.
                __builder.AddAttribute(210, "Tags", _filter.Tags);
                __builder.CloseComponent();
                __builder.AddMarkupContent(211, "\r\n\t\t\t\t\t\t");
                __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.WorkflowList>(212);
                __builder.AddAttribute(213, "Workflows", _gallery);
                __builder.AddAttribute(214, "Tags", _filter.Tags);
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(215, "\r\n\t\t\t\t");
            __builder.OpenElement(216, "div");
            __builder.AddAttribute(217, "class", "tab-pane fade");
            __builder.AddAttribute(218, "id", "audits");
            __builder.AddAttribute(219, "role", "tabpanel");
            __builder.AddAttribute(220, "aria-labelledby", "audits-tab");

            // The pane is built even when the Audits tab is hidden; it then holds only "None".
            if ((_audits?.Count ?? 0) == 0)
            {
                __builder.AddMarkupContent(222, "<p>None</p>");
            }
            else
            {
                __builder.OpenElement(223, "div");
                __builder.AddAttribute(224, "class", "row");
                __builder.OpenElement(226, "div");
                __builder.AddAttribute(227, "class", "col col-8");
                __builder.OpenComponent<global::Welrodex.Lib.Shared.DataGrid<AuditAndAuditor>>(229);
                __builder.AddAttribute(230, "ShowVerification", false);
                // The grid highlights the row whose item is == to the current selection; when
                // nothing is selected yet, no row matches.
                __builder.AddAttribute(231, "Highlighted", (Predicate<AuditAndAuditor>)(item => item == _selectedAudit));
                __builder.AddAttribute(232, "Data", _audits);
                // Dotted property paths naming the two grid columns, the audit's status and the
                // auditor's name.
                __builder.AddAttribute(233, "Properties", new List<string>{"Audit.Status", "Auditor.Name"});
                // Passed as a plain Action rather than an EventCallback, so SelectAudit has to
                // call StateHasChanged itself.
                __builder.AddAttribute(234, "OnSelect", (Action<AuditAndAuditor>)SelectAudit);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddMarkupContent(236, "\r\n\t\t\t\t\t\t\t");
                __builder.OpenElement(237, "div");
                __builder.AddAttribute(238, "class", "col col-4");

                // The actions and the read-only scope panel appear only after a row has been
                // selected.
                if (_selectedAudit != null)
                {
                    __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.AuditActions>(240);
                    __builder.AddAttribute(241, "Auditor", _selectedAudit);
                    // Lets the actions component ask this page to re-render after it changes the
                    // audit.
                    __builder.AddAttribute(242, "OnUpdate", EventCallback.Factory.Create(this, StateHasChanged));
                    // The link is built from the looked-up workflow, which is null when the
                    // audited workflow is not among the user's own.
                    __builder.AddAttribute(243, "WorkflowOpenLink", NavigationManager.GetWorkflowUrl(_selectedAuditWorkflow));
                    __builder.CloseComponent();
                    __builder.AddMarkupContent(244, "\r\n\t\t\t\t\t\t\t\t\t");
                    __builder.OpenComponent<global::Welrodex.Client.Lib.Shared.AuditScope>(245);
                    __builder.AddAttribute(246, "Auditor", _selectedAudit);
                    __builder.AddAttribute(247, "ReadOnly", true);
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // Both modals sit outside the section so that the header buttons and popover links can
            // open them from any tab.
            __builder.AddMarkupContent(248, "\r\n");
            __builder.OpenElement(249, "div");
            __builder.AddAttribute(250, "class", "modal fade");
            __builder.AddAttribute(251, "id", "exampleModal");
            __builder.AddAttribute(252, "tabindex", "-1");
            __builder.AddAttribute(253, "role", "dialog");
            __builder.AddAttribute(254, "aria-labelledby", "exampleModalLabel");
            __builder.AddAttribute(255, "aria-hidden", "true");
            __builder.OpenElement(257, "div");
            __builder.AddAttribute(258, "class", "modal-dialog");
            __builder.AddAttribute(259, "role", "document");
            __builder.OpenElement(261, "div");
            __builder.AddAttribute(262, "class", "modal-content");
            __builder.AddMarkupContent(264, "<div class=\"modal-header\"><h5 class=\"modal-title\" id=\"exampleModalLabel\">Import Spec</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button></div>\r\n\t\t\t");
            __builder.OpenElement(265, "div");
            __builder.AddAttribute(266, "class", "modal-body");
            __builder.OpenElement(268, "textarea");
            __builder.AddAttribute(269, "rows", "3");
            __builder.AddAttribute(270, "placeholder", "Paste Welrodex Spec here");
            __builder.AddAttribute(271, "required");
            // Bound to fromClipboardSpec through onchange, so the field updates when the textarea
            // loses focus, not on each keystroke.
            __builder.AddAttribute(272, "value", BindConverter.FormatValue(fromClipboardSpec));
            __builder.AddAttribute(273, "onchange", EventCallback.Factory.CreateBinder(this, __value => fromClipboardSpec = __value, fromClipboardSpec));
            // Tells the renderer that the onchange binder keeps the value attribute current, so a
            // re-render does not overwrite what the user typed.
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(275, "\r\n\t\t\t");
            __builder.OpenElement(276, "div");
            __builder.AddAttribute(277, "class", "modal-footer");
            __builder.AddMarkupContent(279, "<button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\">Close</button>\r\n\t\t\t\t");
            __builder.OpenElement(280, "button");
            __builder.AddAttribute(281, "type", "button");
            __builder.AddAttribute(282, "class", "btn btn-primary");
            // FromClipboard reads fromClipboardSpec, which the textarea above keeps updated.
            __builder.AddAttribute(283, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FromClipboard));
            __builder.AddContent(285, "Import");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(286, "\r\n");
            __builder.OpenElement(287, "div");
            __builder.AddAttribute(288, "class", "modal fade");
            __builder.AddAttribute(289, "id", "generateModal");
            __builder.AddAttribute(290, "tabindex", "-1");
            __builder.AddAttribute(291, "role", "dialog");
            __builder.AddAttribute(292, "aria-labelledby", "generateModalLabel");
            __builder.AddAttribute(293, "aria-hidden", "true");
            __builder.OpenElement(295, "div");
            __builder.AddAttribute(296, "class", "modal-dialog");
            __builder.AddAttribute(297, "role", "document");
            __builder.OpenElement(299, "div");
            __builder.AddAttribute(300, "class", "modal-content");
            __builder.AddMarkupContent(302, "<div class=\"modal-header\"><h5 class=\"modal-title\" id=\"generateModalLabel\"><img alt=\"ai assistant logo\" src=\"_content/Welrodex.Client.Lib/assets/aisearch.svg\" class=\"aiAssistantLogo\"> Generate smart-contract workflow</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\"><span aria-hidden=\"true\">&times;</span></button></div>\r\n\t\t\t");
            __builder.OpenElement(303, "div");
            __builder.AddAttribute(304, "class", "modal-body");
            __builder.OpenElement(306, "textarea");
            __builder.AddAttribute(307, "rows", "3");
            __builder.AddAttribute(308, "placeholder", "Describe a lifecycle of an object, document or service. Mention who does what during the workflow.");
            __builder.AddAttribute(309, "required");
            __builder.AddAttribute(310, "value", BindConverter.FormatValue(_aiPrompt));
            // Same change-on-blur binding as the import textarea, filling _aiPrompt for
            // ProcessAiPrompt.
            __builder.AddAttribute(311, "onchange", EventCallback.Factory.CreateBinder(this, __value => _aiPrompt = __value, _aiPrompt));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(313, "\r\n\t\t\t");
            __builder.OpenElement(314, "div");
            __builder.AddAttribute(315, "class", "modal-footer");
            __builder.OpenElement(317, "span");
            __builder.AddAttribute(318, "class", "footerLeftButton");
            __builder.OpenElement(320, "a");
            __builder.AddAttribute(321, "href", "/token");
            // Closes the open modal through JavaScript first and then navigates to "token",
            // relative to the app's base address.
            __builder.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals"); NavigationManager.NavigateTo("token"); }));
            __builder.AddContent(324, "Create token instead");
            __builder.CloseElement();
            __builder.AddMarkupContent(325, "\r\n\t\t\t\t\t<br>\r\n\t\t\t\t\t\t");
            __builder.OpenElement(326, "a");
            __builder.AddAttribute(327, "href", "javascript:void(0)");
            // CreateNew closes the modals and opens the step-by-step details page instead of
            // calling the AI.
            __builder.AddAttribute(328, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateNew));
            __builder.AddContent(330, "Use wizard instead");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(331, "\r\n\t\t\t\t");
            __builder.OpenElement(332, "button");
            __builder.AddAttribute(333, "type", "button");
            __builder.AddAttribute(334, "class", "btn btn-primary");
            // ProcessAiPrompt does nothing when the prompt is blank, so the modal stays open.
            __builder.AddAttribute(335, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ProcessAiPrompt));
            __builder.AddContent(337, "Generate");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Sends the prompt to the AI command, parses the returned spec into new workflow metadata,
        /// saves it and opens it; any failure, including a save error turned into an exception,
        /// ends in one message box.
        /// </summary>
        private async Task ProcessAiPrompt()
        {
            // Returns before showing the spinner, so a blank prompt has no visible effect.
            if (string.IsNullOrWhiteSpace(_aiPrompt))
            {
	            return;
            }

            await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Please wait...");
            // Only an auth result that is present and not authenticated is rejected below; a null
            // result compares as not equal to false and the call goes ahead.
            var auth = await AuthenticationStateProvider.Authenticate();
            // Starts empty so the catch block can tell whether the AI had already answered when
            // the failure happened.
            string resultSpec = string.Empty;

            try
            {
	            if (auth?.IsAuthenticated == false)
	            {
		            throw new Exception("AI generation requires authentication.");
	            }

                // The two null arguments are passed as they are; only the prompt and the auth
                // result carry data here.
                resultSpec = await Client.RunAiCommand(_aiPrompt, null, null, auth);

                var workflowMetadata = new WorkflowMetadata();
                // Parsing happens before the modal is closed, so a spec that fails to parse leaves
                // the generate modal open behind the error message.
                workflowMetadata.NewFromSpec(resultSpec);
                
                // closed before saving, so the subscribe prompt a save past the workflow limit opens stays shown
                await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
                // An empty or whitespace result means the save worked; any other text is the error
                // to show.
                var saveError = await Client.SaveWorkflow(workflowMetadata);
                if (string.IsNullOrWhiteSpace(saveError))
                {
                    NavigationManager.OpenWorkflow(workflowMetadata);
                }
                else
                {
                    // Thrown so that the save error is shown through the same catch path as
                    // generation errors, with the generated spec attached.
                    throw new Exception(saveError);
                }
            }
            catch (Exception e)
            {
	            // When the AI did return text it is appended after the error, for example "Save
	            // failed" followed by "Spec:" and the spec on new lines; when the failure came
	            // earlier only the message is shown.
	            var specMsg = string.IsNullOrWhiteSpace(resultSpec) ? string.Empty : "\r\nSpec:\r\n" + resultSpec;
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message + specMsg);
            }
        }

        /// <summary>
        /// Imports a pasted spec as a new workflow: parse it, give the project a distinct name,
        /// copy it into fresh metadata, save it and open it.
        /// </summary>
        private async Task FromClipboard()
        {
            // A blank textarea makes the Import button do nothing.
            if (!string.IsNullOrWhiteSpace(fromClipboardSpec))
            {
                var imported = new WorkflowMetadata();
                Workflow workflow;
				try
				{
					// The new metadata's Features are handed to the deserializer before the
					// Workflow is copied back into that metadata.
					workflow = new WorkflowSerializer().Deserialize(fromClipboardSpec, imported.Features);
                }
				catch (Exception e)
				{
					// The parse error is passed to MyLib.HideSpinner along with false, and the
					// method stops with the import modal still open so the text can be corrected.
					await JsRuntime.InvokeVoidAsync("MyLib.HideSpinner", e.Message, false);
                    return;
                }

                // Modals are closed only after the spec parsed.
                await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
                // Substring needs an Id at least eight characters long; with project "Invoice" the
                // name becomes "Invoice " followed by the first eight characters of the new Id.
                workflow.ProjectName += " " + imported.Id.Substring(0, 8); // ensure project name is unique
                // Passed by ref, so the workflow variable may be replaced by the call; the
                // metadata saved next is the one this call filled.
                imported.SyncFromWorkflow(ref workflow);

				// The same empty-string-means-success rule as in ProcessAiPrompt, but a save error
				// is shown directly rather than thrown.
				var saveError = await Client.SaveWorkflow(imported);
                if (string.IsNullOrWhiteSpace(saveError))
                    NavigationManager.OpenWorkflow(imported);
                else
                    await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", saveError);
            }
        }

        /// <summary>
        /// Loads everything the My projects tab needs; the gallery is left for LoadGallery.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Reads the filter under the key "IndexFilter", the same key UpdateFilter writes, so
            // toggles made earlier in the session come back.
            _filter = await SessionStorage.GetItemAsync<IndexFilter>(nameof(IndexFilter));
            // A filter that was never stored comes back null and is replaced with a new default
            // one, which also releases the render guard in BuildRenderTree.
            _filter ??= new IndexFilter();

            _authState = await AuthenticationStateProvider.Authenticate();
            // Drives whether the "New..." popover is rendered.
            _authenticated = _authState.IsAuthenticated;
            
            var allMyWorkflows = await Client.GetList(_authState);
            // Sorting by Project fixes the order in which WorkflowList receives the user's
            // workflows.
            _myWorkflows = allMyWorkflows.OrderBy(x => x.Project).ToArray();

            // The user's workflows are passed along, so the group list must be requested after
            // they are loaded.
            var allGroups = await Client.GetGroupList(_authState, _myWorkflows);

			try
			{
				// If no access token is available the user is logged out and _audits stays null,
				// which hides the Audits tab.
				_audits = await Client.GetAudits(_authState);
			}
			catch (AccessTokenNotAvailableException e)
			{
				// session timed out back to list view
				await AuthenticationStateProvider.Logout();
			}

			// exclude dapps not created by me and standard group
			_myGroups = allGroups.Where(x => x.User == null || x.User == _authState.UserId).ToArray();
            // Public groups come from the same list as the user's groups, so a public group the
            // user owns can appear in both My projects and Examples.
            _groupGallery = allGroups.Where(x => x.IsPublic).ToArray();
            // Loaded last; until it is set, the My projects badge sum stays null.
            _myTokens = await Client.GetTokenList(_authState);
        }

        /// <summary>
        /// Fetches the public gallery and derives the audited subset and the tag list from it in
        /// one pass; each gallery tab click runs it again.
        /// </summary>
        private async Task LoadGallery()
        {
            var workflows = await Client.GetGallery(_authState);
            _gallery = workflows.OrderBy(x => x.Project).ToArray();
            _auditedGallery = _gallery.Where(x => x.IsAudited).ToArray();
            // Flattens every workflow's tags, drops blank ones and removes duplicates, keeping
            // first-seen order: tags ["a","b"] and ["b",""] give ["a","b"].
            _tags = _gallery.SelectMany(x => x.Tags).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();
        }

        private async Task CreateNew()
        {
            // Modals are closed through JavaScript before leaving the page.
            await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
            NavigationManager.NavigateTo("details");
        }

        private async Task CreateDapp()
        {
            // Only a loaded, empty list blocks; a null list gives null, not false, so the user is
            // sent on to "compose".
            if (_myWorkflows?.Any() == false)
            {
	            await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Please create a smart contract first to use it in a DApp");
	            return;
            }

            NavigationManager.NavigateTo("compose");
        }

        /// <summary>
        /// Applies the caller's change to _filter first and only then saves the whole filter, so
        /// the stored copy always includes the latest click.
        /// </summary>
        private async Task UpdateFilter(Action update)
        {
            update.Invoke();
            await SessionStorage.SetItemAsync(nameof(IndexFilter), _filter);
        }

        private bool AllTags()
        {
	        // Flips the flag and returns its new value; the returned value is discarded by the
	        // link's handler, and the flip alone changes how many tag buttons render.
	        return _allTags = !_allTags;
        }

        private void SelectAudit(AuditAndAuditor audit)
        {
	        // Matches the audit's WorkflowId against the user's own workflows; no match, or a null
	        // list, leaves the workflow null for the open-link.
	        _selectedAuditWorkflow = _myWorkflows?.FirstOrDefault(x => x.Id == audit.Audit.WorkflowId);
	        _selectedAudit = audit;
	        // Needed because the grid calls this method as a plain Action, which does not
	        // re-render the page by itself, so the highlight and side panel would not update.
	        StateHasChanged();
        }
    }
}
