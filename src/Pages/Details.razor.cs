/*
 * A Blazor page, built by hand with RenderTreeBuilder, where a signed-in user creates or edits a
 * workflow's metadata in two steps: basics, then object. OnParametersSetAsync loads the known tags
 * and, when the route carries a Name, the stored workflow. It then rebuilds the validation objects
 * and edit contexts that the forms bind to. BuildRenderTree picks the form from
 * _workflowMetadata.EditStep. The footer's Next button validates the current step, checks that the
 * Url is unique, advances the step and saves through ServiceClient, and opens the editor once the
 * States step is reached. The tag text box rewrites _workflowMetadata.Tags on change and fills
 * FilteredTags with autocomplete suggestions while typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.App.Model.Validators;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Pages
{
    /// <summary>
    /// Needs an authenticated user; the optional Name route segment selects an existing workflow by
    /// its url, and an empty segment starts a new one.
    /// </summary>
    [Authorize]
    [Route("/details/{Name?}")]
    [Layout(typeof(MainLayout))]
    public class Details : ComponentBase
    {
        /// <summary>
        /// Stays null until OnParametersSetAsync assigns it, and while null only the page title
        /// renders; it is set back to null before the ownership check throws.
        /// </summary>
        private WorkflowMetadata? _workflowMetadata;
        /// <summary>
        /// Either deserialized from the stored spec or built from the read-only property
        /// definitions. It goes to PropertyEditor, is checked by ReservedKeywordsValidator, and is
        /// passed by ref to SyncToWorkflow in NextPage.
        /// </summary>
        private Workflow? _workflow;

        /// <summary>
        /// Supplies the icon list used for a new workflow's default image and the property
        /// definitions used for a new workflow's default properties.
        /// </summary>
        [Inject]
        public MetadataService _metadataService { get; set; } = null!;
        [Inject]
        private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;
        [Inject]
        private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        private ServiceClient Client { get; set; } = null!;

        /// <summary>
        /// Also used by GetWorkflow as the workflow url to look up; a blank value makes the header
        /// read "Add new flow".
        /// </summary>
        [Parameter]
        public string Name { get; set; } = null!;
        /// <summary>
        /// Both contexts are recreated on every parameter set, so earlier validation messages are
        /// dropped; NextPage validates only the one matching the current EditStep.
        /// </summary>
        private EditContext DetailsValidationContext { get; set; } = null!;
        private EditContext ObjectValidationContext { get; set; } = null!;

        /// <summary>
        /// Wrappers built over _workflowMetadata; the InputText fields bind to their Project and
        /// Object properties so validation messages attach to those fields.
        /// </summary>
        private WorkflowDetailsValidation WorkflowDetailsValidation { get; set; } = null!;
        private ObjectDetailsValidation ObjectDetailsValidation { get; set; } = null!;
        
        /// <summary>
        /// Every tag known to the server, loaded once because of the ??= in OnParametersSetAsync;
        /// when null or empty, HandleInput offers no suggestions.
        /// </summary>
        private HashSet<string>? Tags { get; set; }
        /// <summary>
        /// The suggestion list: null hides the dropdown, while an empty list shows a disabled "No
        /// results" item.
        /// </summary>
        private IList<string>? FilteredTags { get; set; }

        /// <summary>
        /// Regions give each helper its own sequence-number scope, so every helper can start at 0.
        /// Only the block for the current EditStep is drawn; any other step value shows just the
        /// title and footer.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Workflow details")));
            builder.CloseComponent();

            // OnParametersSetAsync has not finished yet, or loading failed, so nothing beyond the
            // title can be drawn.
            if (_workflowMetadata == null)
            {
                return;
            }

            if (_workflowMetadata.EditStep == WorkflowEditStep.Basics)
            {
                builder.OpenRegion(2);
                RenderHeader(builder, string.IsNullOrWhiteSpace(Name));
                builder.CloseRegion();

                builder.OpenRegion(3);
                RenderDetailsForm(builder);
                builder.CloseRegion();
            }

            if (_workflowMetadata.EditStep == WorkflowEditStep.Object)
            {
                builder.OpenRegion(4);
                // By the object step a name exists, so the header always shows the project name
                // here.
                RenderHeader(builder, false);
                builder.CloseRegion();

                builder.OpenRegion(5);
                RenderObjectForm(builder);
                builder.CloseRegion();
            }

            builder.OpenRegion(6);
            RenderFooter(builder);
            builder.CloseRegion();
        }

        /// <summary>
        /// isNew chooses between a fixed heading and one built from _workflowMetadata.Project;
        /// EditorSteps receives the same metadata instance.
        /// </summary>
        private void RenderHeader(RenderTreeBuilder builder, bool isNew)
        {
            builder.OpenElement(0, "section");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col col-6");
            if (isNew)
            {
                builder.AddMarkupContent(5, "<h1>Add new flow</h1>");
            }
            else
            {
                builder.OpenElement(6, "h1");
                builder.AddContent(7, "Workflow '");
                builder.AddContent(8, _workflowMetadata!.Project);
                builder.AddContent(9, "'");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "col col-6 right");
            builder.OpenComponent<EditorSteps>(12);
            builder.AddAttribute(13, "WorkflowMetadata", _workflowMetadata);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderDetailsForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.OpenComponent<EditForm>(1);
            builder.AddAttribute(2, "EditContext", DetailsValidationContext);
            // The lambda ignores the EditForm's context and returns the RenderDetailsFields method
            // group as the child RenderFragment.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderDetailsFields));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void RenderDetailsFields(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<div class=\"row\"><div class=\"col col-12\"><h2>Insert workflow details</h2></div></div>");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row");
            builder.AddMarkupContent(3, "<div class=\"col col-12\">Workflow name</div>");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col col-12");
            builder.OpenComponent<InputText>(6);
            builder.AddAttribute(7, "type", "text");
            // Value, ValueChanged and ValueExpression together do what @bind-Value would:
            // ValueExpression tells the EditContext which field on WorkflowDetailsValidation the
            // messages belong to.
            builder.AddAttribute(8, "Value", WorkflowDetailsValidation.Project);
            builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { WorkflowDetailsValidation.Project = value; }));
            builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => WorkflowDetailsValidation.Project));
            builder.CloseComponent();
            builder.CloseElement();
            // The url hint appears only once the project has a non-blank name.
            if (!string.IsNullOrWhiteSpace(_workflowMetadata!.Project))
            {
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "col col-12");
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "underling");
                builder.AddContent(15, "Url: www.workflowapp.example/flow/");
                builder.AddContent(16, _workflowMetadata.Url);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "row");
            builder.AddMarkupContent(19, "<div class=\"col col-12\">Description of workflow (<a href=\"https://stackoverflow.com/editing-help\" target=\"_blank\" alt=\"markdown\">markdown</a> supported)</div>");
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "col col-12");
            builder.OpenElement(22, "textarea");
            builder.AddAttribute(23, "rows", "3");
            builder.AddAttribute(24, "type", "text");
            // Equivalent of @bind on a textarea: FormatValue renders the text, CreateBinder writes
            // it back on change, and SetUpdatesAttributeName marks "value" as changed by the
            // browser so the diff does not overwrite what was typed.
            builder.AddAttribute(25, "value", BindConverter.FormatValue(_workflowMetadata.Description));
            builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => { _workflowMetadata.Description = value; }, _workflowMetadata.Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "row");
            builder.AddMarkupContent(29, "<div class=\"col col-12\">Tags</div>");
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "col col-12");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "autocomplete");
            builder.OpenElement(34, "input");
            builder.AddAttribute(35, "type", "text");
            // The displayed text comes from TagsList; it is not two-way bound, so HandleChange is
            // what rewrites the stored tags.
            builder.AddAttribute(36, "value", _workflowMetadata.TagsList);
            builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChange));
            builder.AddAttribute(38, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleInput));
            builder.AddAttribute(39, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, Blur));
            builder.CloseElement();
            // The dropdown needs both a known tag set and a computed filter.
            if (Tags != null && FilteredTags != null)
            {
                builder.OpenElement(40, "ul");
                builder.AddAttribute(41, "class", "options");
                if (FilteredTags.Any())
                {
                    foreach (var tag in FilteredTags)
                    {
                        builder.OpenElement(42, "li");
                        builder.AddAttribute(43, "class", "option");
                        // Each foreach iteration has its own tag variable, so every option's
                        // handler selects its own tag.
                        builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectTag(tag)));
                        builder.OpenElement(45, "span");
                        builder.AddAttribute(46, "class", "option-text");
                        builder.AddContent(47, tag);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                else
                {
                    builder.AddMarkupContent(48, "<li class=\"disabled option\">No results</li>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(49, "<div class=\"row\"><div class=\"col col-12\"><h2>Workflow template</h2></div></div>");

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "row");
            builder.OpenRegion(52);
            // Two cards, one per FlowLayout; the card equal to the current Layout gets the
            // checkmate-selected class.
            RenderLayoutOption(builder, FlowLayout.List, "List view", "Your objects will be displayed in a vertical list", "layout_list.svg");
            builder.CloseRegion();
            builder.OpenRegion(53);
            RenderLayoutOption(builder, FlowLayout.Grid, "Grid view", "Your objects will be displayed in columns", "layout_grid.svg");
            builder.CloseRegion();
            builder.CloseElement();
        }

        private void RenderLayoutOption(RenderTreeBuilder builder, FlowLayout layout, string title, string description, string image)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col col-6");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "createnew-frame168");
            // The event callback re-renders the component after setting Layout, which moves the
            // checkmark.
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _workflowMetadata!.Layout = layout; }));

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "createnew-frame171");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "checkmate " + (_workflowMetadata!.Layout == layout ? "checkmate-selected" : string.Empty));
            builder.CloseElement();
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "createnew-frame167");
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "createnew-text14 smsm-Semibold");
            builder.AddContent(13, title);
            builder.CloseElement();
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "createnew-text15 smsm-Regular");
            builder.AddContent(16, description);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "img");
            builder.AddAttribute(18, "src", $"_content/Welrodex.Client.Lib/assets/{image}");
            builder.AddAttribute(19, "class", "createnew-gridlayout");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderObjectForm(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.OpenComponent<EditForm>(1);
            builder.AddAttribute(2, "EditContext", ObjectValidationContext);
            // As in the details form, the context is ignored and RenderObjectFields becomes the
            // child content.
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => RenderObjectFields));
            builder.CloseComponent();

            builder.OpenComponent<IconEditor>(4);
            builder.AddAttribute(5, "WorkflowMetadata", _workflowMetadata);
            builder.CloseComponent();

            builder.OpenComponent<PropertyEditor>(6);
            // A new empty list is passed on every render.
            builder.AddAttribute(7, "Related", new List<Workflow>());
            builder.AddAttribute(8, "Workflow", _workflow);
            builder.AddAttribute(9, "WorkflowMetadata", _workflowMetadata);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// The Object name is bound through ObjectDetailsValidation so it is validated; Symbol is
        /// bound straight to the metadata and has no field in the edit context.
        /// </summary>
        private void RenderObjectFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");
            builder.AddMarkupContent(2, "<div class=\"col col-12\"><div class=\"frame111-frame127\"><img src=\"_content/Welrodex.Client.Lib/assets/icon_info.svg\" alt=\"24generalinfo2761953\" class=\"frame111-image24generalinfo\">\r\n"
                + "<span class=\"frame111-text10 smsm-Regular\">Object is also defined as an item. Items can be sold, collected, transported or even packaged. "
                + "There’s no limit on the term of object inside a workflow. Every object needs parameters so it would be understood inside a workflow. "
                + "Select the requirements and continue to build your workflow</span></div></div>");
            builder.AddMarkupContent(3, "<div class=\"col col-12\"><h2>Object</h2></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col col-12");
            builder.OpenComponent<InputText>(6);
            builder.AddAttribute(7, "type", "text");
            builder.AddAttribute(8, "placeholder", "Package, House, Document, Parcel etc");
            // Same Value/ValueChanged/ValueExpression triple as the project name, so messages
            // attach to ObjectDetailsValidation.Object.
            builder.AddAttribute(9, "Value", ObjectDetailsValidation.Object);
            builder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { ObjectDetailsValidation.Object = value; }));
            builder.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => ObjectDetailsValidation.Object));
            builder.CloseComponent();
            builder.CloseElement();

            builder.AddMarkupContent(12, "<div class=\"col col-12\">Symbol</div>");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col col-12");
            builder.OpenElement(15, "input");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "value", BindConverter.FormatValue(_workflowMetadata!.Symbol));
            // Manual @bind for Symbol, written back only on change.
            builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, value => { _workflowMetadata.Symbol = value; }, _workflowMetadata.Symbol));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(19, "<div class=\"col col-12\"><span class=\"underling\">Three letter symbol to identity the workflow object.</span></div>");
            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "footer");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "col col-6 nowrap");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "createnew-frame123");
            // Back appears only on the object step, because the basics step has no earlier step;
            // Delete and Next appear on every step.
            if (_workflowMetadata!.EditStep == WorkflowEditStep.Object)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "createnew-textbtn1 likeAButton");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
                builder.AddMarkupContent(11, "<img src=\"_content/Welrodex.Client.Lib/assets/arrow_left_dark.svg\" alt=\"24arrowsmleftI27319521526\" class=\"createnew-image24arrowsmleft\">\r\n"
                    + "<span class=\"createnew-text25 smsm-Semibold\">Back</span>");
                builder.CloseElement();
            }
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "createnew-textbtn2 likeAButton");
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
            builder.AddMarkupContent(15, "<span class=\"createnew-text26\">Delete</span>\r\n"
                + "<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\">");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col col-6 right nowrap");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "createnew-textbtn3 likeAButton");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPage));
            builder.AddMarkupContent(21, "<span class=\"createnew-text27 smsm-Semibold\">Next</span>\r\n"
                + "<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\">");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
        
        /// <summary>
        /// Splits the committed text on commas, trims it and drops blanks. For example " red, Blue
        /// ,, " gives ["red", "Blue"]. The list is cleared first so removed tags disappear, and
        /// each entry is swapped for the stored spelling of a known tag. Duplicates are kept.
        /// </summary>
        private void HandleChange(ChangeEventArgs e)
        {
            var tags = (e.Value?.ToString() ?? string.Empty)
                .Split(",")
                .Select(x => x.Trim())
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .ToList();

            _workflowMetadata!.Tags.Clear();

            foreach (var tag in tags)
            {
                _workflowMetadata.Tags.Add(GetTagOrEquivalent(tag));
            }
        }

        private string GetTagOrEquivalent(string tag)
        {
            // Case-insensitive match against the known tags: if "blue" is known, "Blue" is stored
            // as "blue". Text with no match, or any text while Tags is null, is kept as typed.
            return Tags?.FirstOrDefault(x => x.Equals(tag, StringComparison.InvariantCultureIgnoreCase)) ?? tag;
        }

        /// <summary>
        /// The filter is the last comma-separated segment. Typing "red, bl" gives filter "bl", and
        /// every known tag starting with "bl" (any case) is suggested. Text ending in a comma gives
        /// an empty filter, which hides the dropdown.
        /// </summary>
        private void HandleInput(ChangeEventArgs e)
        {
            if (Tags == null || !Tags.Any())
            {
                return;
            }

            var filter = (e.Value?.ToString() ?? string.Empty)
                .Split(",")
                .Select(x => x.Trim())
                .LastOrDefault();

            // If the segment equals the last committed tag, it has already been accepted, so no
            // suggestions are shown for it.
            var lastTag = _workflowMetadata!.Tags.LastOrDefault();

            if (filter?.Length > 0 && !filter.Equals(lastTag, StringComparison.InvariantCultureIgnoreCase))
            {
                FilteredTags = Tags
                    .Where(x => x.StartsWith(filter, StringComparison.InvariantCultureIgnoreCase))
                    .ToList();
            }
            else
            {
                FilteredTags = null;
            }
        }

        /// <summary>
        /// Replaces the last tag in the list, which HandleChange has already filled with the
        /// partially typed text when the input lost focus, with the chosen suggestion.
        /// </summary>
        private void SelectTag(string tag)
        {
            _workflowMetadata!.Tags.RemoveAt(_workflowMetadata.Tags.Count - 1);
            _workflowMetadata.Tags.Add(tag);
        }

        /// <summary>
        /// Runs on every parameter change. It authenticates, loads an owned workflow or creates
        /// defaults, and then rebuilds both validation wrappers and edit contexts over the current
        /// metadata.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            var authState = await AuthenticationStateProvider.Authenticate();

            // Tags are fetched only on the first pass and reused afterwards.
            Tags ??= await Client.GetTags(authState);

            if (!string.IsNullOrWhiteSpace(Name))
            {
                _workflowMetadata = await GetWorkflow(Name);

                // A missing workflow, or one owned by another user, stops the load with an
                // exception; the metadata is nulled first so the page renders nothing but the
                // title.
                if (_workflowMetadata == null || authState.UserId != _workflowMetadata.User)
                {
                    _workflowMetadata = null;
                    throw new Exception("Cannot retrieve workflow!");
                }
                // A workflow saved at a later step, such as States, reopens here at Basics, since
                // this page only renders the Basics and Object steps.
                if (_workflowMetadata.EditStep > WorkflowEditStep.Object)
                {
                    _workflowMetadata.EditStep = WorkflowEditStep.Basics;
                }
                _workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
            }

            // Reached for a blank Name. The image defaults to the first icon's Icon, or null when
            // there are no icons.
            if (_workflowMetadata == null)
            {
                _workflowMetadata = new WorkflowMetadata();
                _workflowMetadata.Image = _metadataService.GetIcons().FirstOrDefault()?.Icon;
            }

            // A new workflow starts with one property for each read-only definition, created with
            // the metadata's Features.
            if (_workflow == null)
            {
                _workflow = new Workflow()
                {
                    Properties = _metadataService.GetPropertyDefinitions()
                        .Where(x => x.IsReadOnly)
                        .Select(x => x.Type.ToProperty(x.Name, features: _workflowMetadata.Features))
                        .ToList()
                };
            }

            WorkflowDetailsValidation = new WorkflowDetailsValidation(_workflowMetadata);
            DetailsValidationContext = new EditContext(WorkflowDetailsValidation);
            DetailsValidationContext.EnableDataAnnotationsValidation();
            ObjectDetailsValidation = new ObjectDetailsValidation(_workflowMetadata);
            ObjectValidationContext = new EditContext(ObjectDetailsValidation);
            ObjectValidationContext.EnableDataAnnotationsValidation();

            await base.OnParametersSetAsync();
        }

        /// <summary>
        /// Url lookup shared by loading and the uniqueness check in NextPage; a null result means
        /// no workflow has that url.
        /// </summary>
        private async Task<WorkflowMetadata?> GetWorkflow(string url)
        {
            return await Client.GetWorkflowByUrl(url);
        }

        private void PreviousPage()
        {
            _workflowMetadata!.EditStep = WorkflowEditStep.Basics;
        }

        /// <summary>
        /// Checks run in order: the current step's edit context, then on the object step the
        /// reserved-keyword check of the workflow's properties, then url uniqueness. The first
        /// failure shows its messages, joined with CRLF, through the JS ShowMessage function and
        /// stops.
        /// </summary>
        private async Task NextPage()
        {
            if (_workflowMetadata?.EditStep == WorkflowEditStep.Basics && !DetailsValidationContext.Validate())
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", string.Join("\r\n", 
                    DetailsValidationContext.GetValidationMessages()));
                return;
            }
            
            if(_workflowMetadata?.EditStep == WorkflowEditStep.Object && !ObjectValidationContext.Validate())
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", string.Join("\r\n", 
                    ObjectValidationContext.GetValidationMessages()));
                return;
            }

            if (_workflowMetadata?.EditStep == WorkflowEditStep.Object && !new ReservedKeywordsValidator(_workflow!).ValidateProperties(out var errors))
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", string.Join("\r\n", errors));
                return;
            }
            
            var existingWorkflow = await GetWorkflow(_workflowMetadata!.Url);

            // The same url on a different Id means another workflow already owns it; the
            // workflow's own record is allowed.
            if (existingWorkflow != null && existingWorkflow.Id != _workflowMetadata!.Id)
            {
                await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Url needs to be unique");
                return;
            }

            // The step advances before saving so the stored record carries the new step, and the
            // metadata is synced into _workflow first.
            _workflowMetadata!.EditStep++;

            _workflowMetadata.SyncToWorkflow(ref _workflow!);

            var saveError = await Client.SaveWorkflow(_workflowMetadata);

            // A non-blank error from SaveWorkflow rolls the step back, so the page stays where it
            // was.
            if (!string.IsNullOrWhiteSpace(saveError))
            {
                _workflowMetadata.EditStep--;
            }
            else if (_workflowMetadata.EditStep == WorkflowEditStep.States)
            {
                // Leaving the object step reaches States, which this page cannot render, so the
                // editor for the same url opens instead.
                NavigationManager.NavigateTo($"edit/{_workflowMetadata.Url}");
            }
        }

        private async Task Delete()
        {
            // The browser's confirm dialog decides; cancelling leaves everything untouched.
            if (!await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure?"))
            {
                return;
            }

            await Client.DeleteWorkflow(_workflowMetadata!, _workflowMetadata!.Id);

            // After deletion the user goes to the root page.
            NavigationManager.NavigateTo("/");
        }

        /// <summary>
        /// Fire-and-forget: the dropdown stays for 200 ms after focus is lost, so a click on an
        /// option that follows the blur still reaches SelectTag. Then the suggestions are cleared
        /// and a re-render is requested.
        /// </summary>
        private void Blur()
        {
            Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(200));
                FilteredTags = null;
                StateHasChanged();
            });
        }
    }
}
