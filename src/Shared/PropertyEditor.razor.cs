/*
 * Renders and edits the attribute list of a workflow object in place, by building the Blazor
 * render tree by hand. GetProperties pairs each standard definition with the matching workflow
 * property and then appends the custom properties that match no definition. BuildRenderTree draws
 * each pair either as a toggleable standard row or as an editable custom row. Clicks call the
 * Toggle, Remove and Add methods, which change Workflow.Properties and the property flags
 * directly, and the next render shows the result. A separate form collects a new attribute in
 * NewProperty and the _transient/_unique/_global/_otherFlow fields, and AddProperty turns it into
 * a property and then resets that state.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Helpers;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.App.Model.Validators;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Shared;

/// <summary>
/// Holds no copy of the attributes: every edit goes straight into the Workflow parameter's objects,
/// so the caller sees changes at once.
/// </summary>
public class PropertyEditor : ComponentBase
{
  /// <summary>
  /// Raw markup for the "selected" glyph, used in attribute rows and in the option rows of the add
  /// form.
  /// </summary>
  private const string CheckIcon = "<img src=\"_content/Welrodex.Client.Lib/assets/icon_check.svg\" alt=\"16generalcheckI331259135154\" class=\"frame111-image16generalcheck\">";

  private const string SearchIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" fill=\"currentColor\" class=\"bi bi-search\" viewBox=\"0 0 16 16\"><path d=\"M11.742 10.344a6.5 6.5 0 1 0-1.397 1.398h-.001c.03.04.062.078.098.115l3.85 3.85a1 1 0 0 0 1.415-1.414l-3.85-3.85a1.007 1.007 0 0 0-.115-.1zM12 6.5a5.5 5.5 0 1 1-11 0 5.5 5.5 0 0 1 11 0z\"></path></svg>";

  /// <summary>
  /// The types offered in the new-attribute dropdown, shown in this order; AddProperty only ever
  /// receives one of these.
  /// </summary>
  private static readonly PropertyType[] SelectableTypes =
  {
    PropertyType.Text, PropertyType.Integer, PropertyType.Decimal, PropertyType.DateTime, PropertyType.Enum, PropertyType.Date,
    PropertyType.Money, PropertyType.Address, PropertyType.Boolean, PropertyType.File, PropertyType.Image, PropertyType.ForeignKey
  };

  /// <summary>
  /// Changed in place: its Properties list gains and loses entries, and Currency is passed to every
  /// property created here.
  /// </summary>
  [Parameter]
  public Workflow Workflow { get; set; }
  [Parameter]
  public WorkflowMetadata WorkflowMetadata { get; set; }

  /// <summary>
  /// Workflows that foreign keys point to; AddProperty appends a deserialized workflow when its Url
  /// is not yet in the list.
  /// </summary>
  [Parameter]
  public IList<Workflow> Related { get; set; }

  [Inject]
  public Web3AuthenticationStateProvider _authStateProvider { get; set; }

  [Inject]
  private IJSRuntime JsRuntime { get; set; }

  [Inject]
  private NetworkService NetworkService { get; set; }
  [Inject]
  private ServiceClient Client { get; set; }

  /// <summary>
  /// One instance for the component's lifetime; OnParametersSetAsync builds a new EditContext
  /// around it, and AddProperty clears its Name after each add.
  /// </summary>
  private NewPropertyModel NewProperty { get; } = new NewPropertyModel();

  EditContext NewPropertyEditContext { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.AddMarkupContent(0, "<div class=\"row\"><div class=\"col col-12\"><h2>Object attributes</h2></div></div>\r\n");
    builder.OpenElement(1, "div");
    builder.AddAttribute(2, "class", "row");
    // Sequence numbers repeat on each pass, as Blazor expects inside a loop; the region in the
    // defined branch gives RenderDefinedProperty its own numbering.
    foreach (var (definition, property) in GetProperties())
    {
      builder.OpenElement(3, "div");
      builder.AddAttribute(4, "class", "col col-6");
      builder.OpenElement(5, "div");
      builder.AddAttribute(6, "class", "frame111-frame1701 smallForm");
      // GetProperties never yields both parts null. A pair without a definition is a custom
      // attribute and gets its own EditForm, so DataAnnotationsValidator checks that property
      // object.
      if (definition == null && property != null)
      {
        builder.OpenComponent<EditForm>(7);
        builder.AddAttribute(8, "Model", property);
        builder.AddAttribute(9, "class", "frame111-frame168");
        builder.AddAttribute(10, "style", "width:100%;");
        builder.AddAttribute(11, "ChildContent", (RenderFragment<EditContext>)(context => childBuilder => RenderCustomProperty(childBuilder, property)));
        builder.CloseComponent();
      }
      else if (definition != null)
      {
        builder.OpenRegion(12);
        RenderDefinedProperty(builder, definition, property);
        builder.CloseRegion();
      }
      builder.CloseElement();
      builder.CloseElement();
    }
    builder.CloseElement();
    // The add form is bound to NewPropertyEditContext rather than to a Model, so AddProperty can
    // call Validate on the same context the inputs report to.
    builder.OpenComponent<EditForm>(13);
    builder.AddAttribute(14, "EditContext", NewPropertyEditContext);
    builder.AddAttribute(15, "ChildContent", (RenderFragment<EditContext>)(context => RenderNewPropertyForm));
    builder.CloseComponent();
  }

  void RenderCustomProperty(RenderTreeBuilder builder, Property property)
  {
    builder.OpenComponent<DataAnnotationsValidator>(0);
    builder.CloseComponent();
    builder.OpenElement(1, "div");
    builder.AddAttribute(2, "class", "frame111-frame168");
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "frame111-selector01 likeAButton");
    // The check icon works as a remove button; RemoveProperty asks for confirmation first.
    builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveProperty(property)));
    builder.AddMarkupContent(6, CheckIcon);
    builder.CloseElement();
    builder.OpenElement(7, "div");
    builder.AddAttribute(8, "class", "frame111-frame167");
    builder.OpenElement(9, "span");
    builder.AddAttribute(10, "class", "frame111-text13 smsm-Regular");
    builder.OpenComponent<InputText>(11);
    builder.AddAttribute(12, "type", "text");
    builder.AddAttribute(13, "Value", property.Name);
    // Renaming writes to the property at once, with no separate save step.
    builder.AddAttribute(14, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => property.Name = value)));
    builder.AddAttribute(15, "ValueExpression", (Expression<Func<string>>)(() => property.Name));
    builder.CloseComponent();
    builder.CloseElement();
    // The extra editor depends on both the Type value and the runtime class; if they disagree, no
    // editor is drawn.
    if (property.Type == PropertyType.Enum && property is EnumProperty enumProperty)
    {
      builder.OpenRegion(16);
      RenderEnumValues(builder, enumProperty);
      builder.CloseRegion();
    }
    else if (property.Type == PropertyType.Money && property is MoneyProperty moneyProperty)
    {
      builder.OpenRegion(17);
      RenderTokenSelector(builder, moneyProperty);
      builder.CloseRegion();
    }
    builder.OpenElement(18, "div");
    builder.AddAttribute(19, "class", "propTags");
    RenderTag(builder, 20, "Transient", property.Transient, () => ToggleTransient(property));
    RenderTag(builder, 21, "Unique", property.Unique, () => ToggleUnique(property));
    RenderTag(builder, 22, "Global", property.IsGlobal, () => ToggleGlobal(property));
    // The Indexed tag is offered only for address properties, although the other toggles also
    // clear IsIndexed.
    if (property is AddressProperty)
    {
      RenderTag(builder, 23, "Indexed", property.IsIndexed, () => ToggleIndexed(property));
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.OpenElement(24, "div");
    builder.AddAttribute(25, "class", "frame111-tag");
    builder.OpenElement(26, "span");
    builder.AddAttribute(27, "class", "frame111-text14");
    builder.AddContent(28, EnumExtensions.GetEnumDescription(property.Type));
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
  }

  void RenderEnumValues(RenderTreeBuilder builder, EnumProperty enumProperty)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "row enumDetails");
    // Draws one row per value, numbered from 0, with an input and a remove button, followed by an
    // "Add value" button.
    for (int i = 0; i < enumProperty.EnumValues.Count; i++)
    {
      // Each lambda must capture its own copy of the position. Capturing i directly would give
      // every handler the final count, which is past the end of the list.
      var index = i;
      builder.OpenElement(2, "div");
      builder.AddAttribute(3, "class", "col col-12 row");
      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "col-1");
      builder.AddContent(6, index);
      builder.AddContent(7, ".");
      builder.CloseElement();
      builder.OpenElement(8, "div");
      builder.AddAttribute(9, "class", "col-7");
      builder.OpenElement(10, "input");
      builder.AddAttribute(11, "type", "text");
      builder.AddAttribute(12, "class", "inputSm");
      builder.AddAttribute(13, "value", BindConverter.FormatValue(enumProperty.EnumValues[index]));
      // Writes the edited text back into the list slot on the change event, not on each keystroke.
      builder.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, value => enumProperty.EnumValues[index] = value, enumProperty.EnumValues[index]));
      builder.SetUpdatesAttributeName("value");
      builder.CloseElement();
      builder.CloseElement();
      builder.OpenElement(15, "div");
      builder.AddAttribute(16, "class", "col-3");
      builder.OpenElement(17, "span");
      builder.AddAttribute(18, "class", "likeAButton");
      // RemoveAt shifts the later values down by one. The re-render after the event renumbers
      // them, so the captured indexes match the list again.
      builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => enumProperty.EnumValues.RemoveAt(index)));
      builder.AddMarkupContent(20, "🗙");
      builder.CloseElement();
      builder.CloseElement();
      builder.CloseElement();
    }
    builder.OpenElement(21, "div");
    builder.AddAttribute(22, "class", "col col-12");
    builder.OpenElement(23, "button");
    builder.AddAttribute(24, "type", "button");
    builder.AddAttribute(25, "class", "btnSmall btnSecondary likeAButton");
    // New values start as empty strings and are filled in through the input above.
    builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => enumProperty.EnumValues.Add(string.Empty)));
    builder.AddContent(27, "Add value");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
  }

  void RenderTokenSelector(RenderTreeBuilder builder, MoneyProperty moneyProperty)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "row enumDetails");
    builder.AddMarkupContent(2, "<div class=\"col col-4\">Token:</div>");
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "col col-8");
    builder.OpenElement(5, "select");
    builder.AddAttribute(6, "name", "currency");
    builder.AddAttribute(7, "value", moneyProperty.TokenAddress?.Name);
    builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
    {
      // Finds the address property whose name equals the selected value. If nothing matches, for
      // example when the "Workflow default" option (which has no value attribute) is picked,
      // FirstOrDefault returns null and TokenAddress is cleared.
      moneyProperty.TokenAddress = Workflow.Properties.OfType<AddressProperty>().FirstOrDefault(p => p.Name == e.Value?.ToString());
    }));
    builder.OpenElement(9, "option");
    builder.AddContent(10, "Workflow default");
    builder.CloseElement();
    // Every address property of the workflow is offered as a token, sorted by name; the option
    // value is the name, and the handler above matches on it.
    foreach (var addressProperty in Workflow.Properties.OfType<AddressProperty>().OrderBy(m => m.Name))
    {
      builder.OpenElement(11, "option");
      builder.AddAttribute(12, "value", addressProperty.Name);
      builder.AddContent(13, "'");
      builder.AddContent(14, addressProperty.Name);
      builder.AddContent(15, "' address");
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
  }

  void RenderDefinedProperty(RenderTreeBuilder builder, PropertyDefinition definition, Property property)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "frame111-frame168");
    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "class", "frame111-frame171");
    // Three states: an active definition with no property shows an empty selector that adds it, an
    // active one with a property shows a checked selector that removes it, and an inactive one
    // shows only a "soon" badge with no click handler.
    if (property == null && definition.IsActive)
    {
      builder.OpenElement(4, "div");
      builder.AddAttribute(5, "class", "frame111-selector likeAButton");
      builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleProperty(definition, property)));
      builder.CloseElement();
    }
    else if (definition.IsActive)
    {
      builder.OpenElement(7, "div");
      builder.AddAttribute(8, "class", "frame111-selector01 likeAButton");
      builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleProperty(definition, property)));
      builder.AddMarkupContent(10, CheckIcon);
      builder.CloseElement();
    }
    else
    {
      builder.AddMarkupContent(11, "<div class=\"greybadge\"><span class=\"badge badge-coming\">soon</span></div>");
    }
    builder.OpenElement(12, "div");
    builder.AddAttribute(13, "class", "frame111-frame167");
    builder.OpenElement(14, "span");
    builder.AddAttribute(15, "class", "frame111-text12 smsm-Semibold");
    // Prefers the workflow property's name, which can differ from the definition's name, depending
    // on how FindProperty matched them.
    builder.AddContent(16, property?.Name ?? definition?.Name);
    builder.CloseElement();
    builder.OpenElement(17, "span");
    builder.AddAttribute(18, "class", "frame111-text13 smsm-Regular");
    builder.AddContent(19, definition?.Description ?? "Custom property");
    builder.CloseElement();
    // Tags are chosen by the property's name, not its definition. "Name" gets Unique/Global, three
    // other standard names get Transient/Global, and any other standard attribute gets no tags.
    if (property?.Name == "Name")
    {
      builder.OpenElement(20, "div");
      builder.AddAttribute(21, "class", "propTags");
      RenderTag(builder, 22, "Unique", property.Unique, () => ToggleUnique(property));
      RenderTag(builder, 23, "Global", property.IsGlobal, () => ToggleGlobal(property));
      builder.CloseElement();
    }
    else if (property?.Name == "Price" || property?.Name == "Description" || property?.Name == "Image")
    {
      builder.OpenElement(24, "div");
      builder.AddAttribute(25, "class", "propTags");
      RenderTag(builder, 26, "Transient", property.Transient, () => ToggleTransient(property));
      RenderTag(builder, 27, "Global", property.IsGlobal, () => ToggleGlobal(property));
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    builder.OpenElement(28, "div");
    builder.AddAttribute(29, "class", "frame111-tag");
    builder.OpenElement(30, "span");
    builder.AddAttribute(31, "class", "frame111-text14");
    // The type label comes from the definition, so it shows even when the attribute is not
    // present.
    builder.AddContent(32, EnumExtensions.GetEnumDescription(definition.Type));
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
  }

  /// <summary>
  /// Wraps each tag in a region keyed by the caller's sequence number, so several tags can reuse
  /// inner numbers 0–3 in the same parent. The "active" class marks the flag as set.
  /// </summary>
  void RenderTag(RenderTreeBuilder builder, int sequence, string text, bool active, Action onClick)
  {
    builder.OpenRegion(sequence);
    builder.OpenElement(0, "span");
    builder.AddAttribute(1, "class", "likeAButton " + (active ? "active" : string.Empty));
    builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
    builder.AddContent(3, text);
    builder.CloseElement();
    builder.CloseRegion();
  }

  void RenderNewPropertyForm(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "addNewForm dropShadow row");
    builder.AddMarkupContent(2, "<div class=\"col col-12\"><b>Add custom attribute:</b></div>");
    builder.OpenElement(3, "div");
    builder.AddAttribute(4, "class", "col col-6");
    builder.OpenComponent<InputText>(5);
    builder.AddAttribute(6, "type", "text");
    builder.AddAttribute(7, "placeholder", "Name");
    builder.AddAttribute(8, "Value", NewProperty.Name);
    builder.AddAttribute(9, "ValueChanged", EventCallback.Factory.Create<string>(this, (Action<string>)(value => NewProperty.Name = value)));
    builder.AddAttribute(10, "ValueExpression", (Expression<Func<string>>)(() => NewProperty.Name));
    builder.CloseComponent();
    builder.CloseElement();
    builder.OpenElement(11, "div");
    builder.AddAttribute(12, "class", "col col-6");
    builder.OpenElement(13, "select");
    builder.AddAttribute(14, "value", BindConverter.FormatValue(NewProperty.PropertyType));
    // The binder converts the selected option text back to a PropertyType; changing it re-renders
    // the form, which shows or hides the foreign-key search below.
    builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder<PropertyType>(this, value => NewProperty.PropertyType = value, NewProperty.PropertyType));
    builder.SetUpdatesAttributeName("value");
    foreach (var type in SelectableTypes)
    {
      builder.OpenElement(16, "option");
      builder.AddAttribute(17, "value", type);
      builder.AddContent(18, EnumExtensions.GetEnumDescription(type));
      builder.CloseElement();
    }
    builder.CloseElement();
    builder.CloseElement();
    // Only foreign keys need a target workflow. The search box fills _searchText on change, and
    // the button calls Find to resolve it into _otherFlow.
    if (NewProperty.PropertyType == PropertyType.ForeignKey)
    {
      builder.AddMarkupContent(19, "<div class=\"col col-12\"><b>Other flow:</b></div>");
      builder.OpenElement(20, "div");
      builder.AddAttribute(21, "class", "col col-6");
      builder.OpenElement(22, "input");
      builder.AddAttribute(23, "type", "text");
      builder.AddAttribute(24, "placeholder", "Workflow name or url");
      builder.AddAttribute(25, "value", BindConverter.FormatValue(_searchText));
      builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, value => _searchText = value, _searchText));
      builder.SetUpdatesAttributeName("value");
      builder.CloseElement();
      builder.CloseElement();
      builder.OpenElement(27, "div");
      builder.AddAttribute(28, "class", "col col-6");
      builder.OpenElement(29, "div");
      builder.AddAttribute(30, "class", "createnew-textbtn1 likeAButton btnRound col");
      builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Find));
      builder.AddMarkupContent(32, SearchIcon);
      builder.CloseElement();
      builder.CloseElement();
    }
    // These three toggles edit component fields, not NewProperty, so they sit outside validation
    // and AddProperty reads them directly.
    RenderOption(builder, 33, _transient, "Transient",
      "Can only be used as method parameter or within transitions (conditions, payments). Not stored on blockchain.",
      () => _transient = !_transient);
    RenderOption(builder, 34, _unique, "Unique",
      "Accepts only unique values - if any object already exists with the same value, throws an exception. Also adds a finder method.",
      () => _unique = !_unique);
    RenderOption(builder, 35, _global, "Global",
      "Shared value defined at the workflow level. Great for configuring global variables which can only be changed by the owner of the contract.",
      () => _global = !_global);
    builder.OpenElement(36, "div");
    builder.AddAttribute(37, "class", "col col-12 right");
    builder.OpenElement(38, "div");
    builder.AddAttribute(39, "class", "btnSecondary");
    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddProperty));
    builder.AddMarkupContent(41, "<span class=\"\">Add attribute</span>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseElement();
  }

  /// <summary>
  /// Builds the option row by concatenating title and description into raw markup; every call here
  /// passes fixed strings.
  /// </summary>
  void RenderOption(RenderTreeBuilder builder, int sequence, bool selected, string title, string description, Action onClick)
  {
    builder.OpenRegion(sequence);
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "col col-12");
    builder.OpenElement(2, "div");
    builder.AddAttribute(3, "class", "frame111-frame171 likeAButton");
    builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
    if (!selected)
    {
      builder.AddMarkupContent(5, "<div class=\"frame111-selector\"></div>");
    }
    else
    {
      builder.AddMarkupContent(6, "<div class=\"frame111-selector01\">" + CheckIcon + "</div>");
    }
    builder.AddMarkupContent(7, "<div class=\"frame111-frame167\"><span class=\"frame111-text12 smsm-Semibold\">" + title
      + "</span>\r\n<span class=\"frame111-text13 smsm-Regular\">" + description + "</span></div>");
    builder.CloseElement();
    builder.CloseElement();
    builder.CloseRegion();
  }

  /// <summary>
  /// The browser's confirm dialog blocks until answered; the property is removed only when it
  /// returns true.
  /// </summary>
  async Task RemoveProperty(Property property)
  {
    if (property == default) return;
    var confirmed = await JsRuntime.InvokeAsync<bool>("confirm", $"Are you sure you wish to remove property {property?.Name}?");
    if (!confirmed) return;
    Workflow.Properties.Remove(property);
  }

  /// <summary>
  /// Uses the token's address on its selected blockchain kind when that is not blank, and otherwise
  /// falls back to its Id; the last argument is passed as the fixed value 18.
  /// </summary>
  static Currency TokenToCurrency(TokenMetadata token)
  {
    var address = token.GetAddress(token.SelectedBlockchainKind);
    return new Currency(token.Object, token.Symbol,
      !string.IsNullOrWhiteSpace(address) ? address : token.Id, 18);
  }

  /// <summary>
  /// Refilled from the service's token list every time parameters are set.
  /// </summary>
  private List<Currency> _myCurrencies = new List<Currency>();

  /// <summary>
  /// Runs on every parameter change. It rebuilds the EditContext, which drops earlier validation
  /// messages, and fetches the token list again.
  /// </summary>
  protected override async Task OnParametersSetAsync()
  {
    NewPropertyEditContext = new EditContext(NewProperty);
    NewPropertyEditContext.EnableDataAnnotationsValidation();
    var tokens = await Client.GetTokenList(await _authStateProvider.Authenticate());
    _myCurrencies = tokens.Select(TokenToCurrency).ToList();
    await base.OnParametersSetAsync();
  }

  /// <summary>
  /// Choices for the attribute being added. AddProperty applies at most one of them and resets all
  /// three after a successful add.
  /// </summary>
  private bool _transient, _unique, _global;

  private string _searchText;
  /// <summary>
  /// Set by Find and read by AddProperty for foreign keys; cleared after each successful add.
  /// </summary>
  private WorkflowMetadata _otherFlow;
  private async Task Find()
  {
    try
    {
      _otherFlow = null;
      _otherFlow = await Client.GetWorkflowByUrl(_searchText);
      // A null result is raised as an exception so it reaches the user through the same message
      // call as a failed lookup. If the lookup itself throws, _otherFlow stays cleared.
      if (_otherFlow == default) throw new Exception("Cannot find workflow " + _searchText);
      // On success the search box is rewritten to the found workflow's canonical Url.
      _searchText = _otherFlow?.Url;
    }
    catch (Exception ex)
    {
      await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", ex.Message);
    }
  }

  private async Task AddProperty()
  {
    // Validation covers the Name rules on NewPropertyModel; every message is joined with commas
    // into one popup.
    if (!NewPropertyEditContext.Validate())
    {
      await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", string.Join(",", NewPropertyEditContext.GetValidationMessages()));
      return;
    }

    if (Workflow.FindProperty(NewProperty.Name.Trim()) != default)
    {
      await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", $"Attribute {NewProperty.Name.Trim()} already exists.");
      return;
    }

    // Global values may not be these types. Of them only ForeignKey can be picked from
    // SelectableTypes, so the check mainly stops global foreign keys.
    if (_global && new[]
        {
          PropertyType.HtmlText, PropertyType.UnlimitedText, PropertyType.ForeignKey
        }.Contains(NewProperty.PropertyType))
    {
      await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", $"Global property can only be a text, number, yes/no or user.");
      return;
    }
    // Name is non-null here because the Required check passed; trimming drops spaces around it.
    var property = NewProperty.PropertyType.ToProperty(NewProperty.Name.Trim(), Workflow.Currency, this.WorkflowMetadata.Features);
    // Only one flag is applied, in priority order: global first, then transient, then unique. For
    // example, with both Transient and Unique ticked, the new property is only Transient.
    if (_global) { property.IsGlobal = _global; }
    else if (_transient) { property.Transient = _transient; }
    else if (_unique) { property.Unique = _unique; }
    if (property is ForeignKeyProperty foreignKeyProperty)
    {
      // A foreign key needs a resolved workflow; without one the add stops before anything is
      // changed.
      if (string.IsNullOrWhiteSpace(_otherFlow?.Url))
      {
        await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", $"Please provide link to other flow");
        return;
      }

      // The linked workflow is added to Related only when no entry has the same Url, so adding a
      // second key to the same flow does not add it twice.
      if (Related.All(r => r.Url != _otherFlow.Url))
      {
        Related.Add(new WorkflowSerializer().Deserialize(this._otherFlow.Spec, this._otherFlow.Features));
      }

      foreignKeyProperty.FlowUrl = _otherFlow.Url;
    }
    // The property is added first, then the form state is cleared; PropertyType is kept, so the
    // dropdown stays on the last type.
    Workflow.Properties.Add(property);
    _transient = _global = _unique = false;
    _otherFlow = null;
    _searchText = null;
    NewProperty.Name = string.Empty; //reset editcontext model
  }

  /// <summary>
  /// Yields standard definitions first, in service order, each with whatever Workflow.FindProperty
  /// returns (possibly null), then every workflow property whose name was not matched. Example:
  /// properties Name, Price and Color against definitions Name, Price and Image yield (Name, Name),
  /// (Price, Price), (Image, null) and (null, Color).
  /// </summary>
  IEnumerable<(PropertyDefinition definition, Property property)> GetProperties()
  {
    var usedProperties = new HashSet<string>();

    foreach (var definition in new MetadataService().GetPropertyDefinitions())
    {
      var property = Workflow.FindProperty(definition);
      // Matching is recorded by property name, so any other workflow property with that same name
      // is also left out of the custom list.
      if (property != default) usedProperties.Add(property.Name);
      yield return (definition, property);
    }
    foreach (var property in Workflow.Properties.Where(x => !usedProperties.Contains(x.Name)))
    {
      yield return (null, property);
    }
  }
  /// <summary>
  /// A present property is removed only when its definition exists and is not read-only; a
  /// read-only one ignores the click. A missing property is created only for an active definition
  /// and is named after it.
  /// </summary>
  void ToggleProperty(PropertyDefinition definition, Property property)
  {
    if (property != default)
    {
      if (definition?.IsReadOnly == false)
        Workflow.Properties.Remove(property);
    }
    else if (definition.IsActive)
    {
      var addedProperty = definition.Type.ToProperty(Workflow.Currency, this.WorkflowMetadata.Features);
      addedProperty.Name = definition.Name;
      Workflow.Properties.Add(addedProperty);
    }
  }

  /// <summary>
  /// Turning Global on clears Transient, Unique and Indexed, since these flags exclude each other;
  /// turning it off clears only Global. For example, a Unique property switched to Global ends with
  /// Unique false and IsGlobal true.
  /// </summary>
  void ToggleGlobal(Property property)
  {
    if (property.IsGlobal) { property.IsGlobal = false; }
    else
    {
      property.Transient = false;
      property.IsGlobal = true;
      property.Unique = false;
      property.IsIndexed = false;
    }
  }
  /// <summary>
  /// Same exclusive pattern: turning Indexed on clears the other three flags.
  /// </summary>
  void ToggleIndexed(Property property)
  {
    if (property.IsIndexed) { property.IsIndexed = false; }
    else
    {
      property.Transient = false;
      property.IsGlobal = false;
      property.Unique = false;
      property.IsIndexed = true;
    }
  }

  /// <summary>
  /// Turning Unique on clears Transient, Global and Indexed; turning it off changes nothing else.
  /// </summary>
  void ToggleUnique(Property property)
  {
    if (property.Unique) { property.Unique = false; }
    else
    {
      property.Transient = false;
      property.IsGlobal = false;
      property.Unique = true;
      property.IsIndexed = false;
    }
  }

  /// <summary>
  /// Turning Transient on clears the other three flags, so a property never carries two of them
  /// through these toggles.
  /// </summary>
  void ToggleTransient(Property property)
  {
    if (property.Transient) { property.Transient = false; }
    else
    {
      property.Transient = true;
      property.IsGlobal = false;
      property.Unique = false;
      property.IsIndexed = false;
    }
  }

  /// <summary>
  /// Form model for the add form. PropertyType is a plain field that starts at the enum's default
  /// value. Name must be non-empty and not only whitespace, as Required checks by default, and must
  /// also pass ReservedKeywordValidator.
  /// </summary>
  public class NewPropertyModel
  {
    public PropertyType PropertyType;
    [Required]
    [ReservedKeywordValidator]
    public string Name { get; set; }
  }
}
