/*
 * Renders a token details form (name, symbol, initial supply, decimals and a template picker) and
 * validates it with data annotations. Three validation objects are built from the same Token, each
 * with its own EditContext, and the form renders nothing until OnParametersSetAsync has created
 * them. Each input writes its value straight back into its validation object. The supply and
 * decimals inputs share one context. A caller uses Validate to run all three contexts and get the
 * combined messages, and toggling a template only notifies Token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.App.Model.Validators;
using Welrodex.Lib.Shared;

namespace Welrodex.Client.Lib.Shared;

public class TokenEditor : ComponentBase
{
    /// <summary>
    /// Each object gets its own EditContext below, so each EditForm tracks only its own fields. All
    /// three stay null until OnParametersSetAsync sees a non-null Token.
    /// </summary>
    private TokenDetailsValidation NameValidation;
    private TokenDetailsValidation SymbolValidation;
    private TokenDetailsValidation MintValidation;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Checking one field is enough because OnParametersSetAsync creates all three objects and
        // contexts together. Without this guard the lambdas below would dereference null.
        if (SymbolValidation == null) return;

        // The integer arguments are the renderer's sequence numbers for diffing. Each must stay a
        // unique constant at its call site, including those inside the ChildContent lambdas.
        builder.AddMarkupContent(0, "<div class=\"col col-12 formtextelement\">\r\n\tToken name (min 3 characters)\r\n</div>\r\n");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "col col-12");
        builder.OpenComponent<EditForm>(3);
        builder.AddAttribute(4, "EditContext", NameValidationContext);
        // The fragment reads NameValidation.Name at render time, and ValueChanged writes edits
        // back to it. ValueExpression gives InputText the field identifier it needs to attach
        // validation messages in NameValidationContext.
        builder.AddAttribute(5, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<InputText>(6);
            formBuilder.AddAttribute(7, "class", "deployInput");
            formBuilder.AddAttribute(8, "type", "text");
            formBuilder.AddAttribute(9, "Value", NameValidation.Name);
            formBuilder.AddAttribute(10, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { NameValidation.Name = value; }));
            formBuilder.AddAttribute(11, "ValueExpression", (Expression<Func<string>>)(() => NameValidation.Name));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "col col-12 formtextelement");
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "underling");
        builder.AddContent(17, "Url: www.tokenhub.example/token/");
        // Token.Url is rendered as its own text node after the fixed prefix, so it is re-read on
        // every render.
        builder.AddContent(18, Token.Url);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n");
        builder.AddMarkupContent(20, "<div class=\"col col-12 formtextelement\">\r\n\tToken symbol (3-5 characters)\r\n</div>\r\n");
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "col col-12");
        builder.OpenComponent<EditForm>(23);
        builder.AddAttribute(24, "EditContext", SymbolValidationContext);
        builder.AddAttribute(25, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<InputText>(26);
            formBuilder.AddAttribute(27, "class", "deployInput");
            formBuilder.AddAttribute(28, "type", "text");
            formBuilder.AddAttribute(29, "Value", SymbolValidation.Symbol);
            formBuilder.AddAttribute(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { SymbolValidation.Symbol = value; }));
            formBuilder.AddAttribute(31, "ValueExpression", (Expression<Func<string>>)(() => SymbolValidation.Symbol));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n");
        builder.AddMarkupContent(33, "<div class=\"col col-12 formtextelement\"><span class=\"underling\">Most commonly 3 capital letters.</span></div>\r\n");
        builder.AddMarkupContent(34, "<div class=\"col col-12 formtextelement\">\r\n\tInitial supply\r\n</div>\r\n");
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "col col-12");
        builder.OpenComponent<EditForm>(37);
        builder.AddAttribute(38, "EditContext", MintValidationContext);
        builder.AddAttribute(39, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            // InputNumber parses the typed text into a long. Text that cannot be parsed does not
            // update InitialMint, and a parse message is added to MintValidationContext instead.
            formBuilder.OpenComponent<InputNumber<long>>(40);
            formBuilder.AddAttribute(41, "class", "deployInput");
            formBuilder.AddAttribute(42, "type", "text");
            formBuilder.AddAttribute(43, "Value", MintValidation.InitialMint);
            formBuilder.AddAttribute(44, "ValueChanged", EventCallback.Factory.Create<long>(this, value => { MintValidation.InitialMint = value; }));
            formBuilder.AddAttribute(45, "ValueExpression", (Expression<Func<long>>)(() => MintValidation.InitialMint));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(46, "\r\n");
        builder.AddMarkupContent(47, "<div class=\"col col-12 formtextelement\">\r\n\tDecimals\r\n</div>\r\n");
        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "col col-12 formtextelement");
        builder.OpenComponent<EditForm>(50);
        // Decimals reuses MintValidationContext, so its messages and the initial supply messages
        // are validated and collected together.
        builder.AddAttribute(51, "EditContext", MintValidationContext);
        builder.AddAttribute(52, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
        {
            formBuilder.OpenComponent<InputNumber<int>>(53);
            formBuilder.AddAttribute(54, "class", "deployInput");
            formBuilder.AddAttribute(55, "type", "text");
            formBuilder.AddAttribute(56, "Value", MintValidation.Decimals);
            formBuilder.AddAttribute(57, "ValueChanged", EventCallback.Factory.Create<int>(this, value => { MintValidation.Decimals = value; }));
            formBuilder.AddAttribute(58, "ValueExpression", (Expression<Func<int>>)(() => MintValidation.Decimals));
            formBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(59, "\r\n");
        builder.OpenElement(60, "div");
        builder.AddAttribute(61, "class", "col col-12");
        // Built on every render from the interfaces for Token.SelectedChain, mapping Item1 to
        // Item2. If two entries share the same Item1, ToDictionary throws.
        var interfaces = _metadataService.GetTokenInterfaces(Token.SelectedChain).ToDictionary(x => x.Item1, x => x.Item2);
        builder.AddMarkupContent(62, "<h2>Template:</h2> ");
        builder.OpenComponent<Multiselect>(63);
        // The same key set is passed as PseudoOptions, Options and List, and the full dictionary
        // is passed as Labels.
        builder.AddAttribute(64, "PseudoOptions", interfaces.Keys);
        builder.AddAttribute(65, "Small", true);
        builder.AddAttribute(66, "List", interfaces.Keys.ToList());
        builder.AddAttribute(67, "NoneIsAny", false);
        builder.AddAttribute(68, "OnToggle", EventCallback.Factory.Create<IList<string>>(this, OnToggle));
        builder.AddAttribute(69, "Options", interfaces.Keys);
        builder.AddAttribute(70, "Labels", interfaces);
        builder.CloseComponent();
        builder.CloseElement();
    }
    
    [Parameter]
    public TokenMetadata Token { get; set; }

    private EditContext NameValidationContext { get; set; }
    private EditContext SymbolValidationContext { get; set; }
    private EditContext MintValidationContext { get; set; }

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // The MintValidation check makes setup run only once. Later parameter updates, even with a
        // different Token instance, keep the contexts bound to the objects built from the first
        // non-null Token.
        if (Token == null || MintValidation != null) return;

        NameValidation = new TokenDetailsValidation(Token);
        SymbolValidation = new TokenDetailsValidation(Token);
        MintValidation = new TokenDetailsValidation(Token);

        NameValidationContext = new EditContext(NameValidation);
        SymbolValidationContext = new EditContext(SymbolValidation);
        MintValidationContext = new EditContext(MintValidation);

        // Without these calls, EditContext.Validate would check no attribute rules and would
        // always report success.
        NameValidationContext.EnableDataAnnotationsValidation();
        SymbolValidationContext.EnableDataAnnotationsValidation();
        MintValidationContext.EnableDataAnnotationsValidation();
    }

    [Inject]
    MetadataService _metadataService { get; set; }
    
    [Inject]
    IJSRuntime JsRuntime { get; set; }

    /// <summary>
    /// The selected list is ignored. The handler only calls Token.StateHasChanged.
    /// </summary>
    private void OnToggle(IList<string> selected)
    {
        Token.StateHasChanged();
    }

    /// <summary>
    /// Returns true with a null error while the contexts are not yet built. Otherwise, all three
    /// Validate calls run before their results are combined, so every form shows its messages. A
    /// failure in the name form does not stop the symbol and mint checks.
    /// </summary>
    public bool Validate(out string error)
    {
        error = null;
        // Only two contexts are checked here because all three are assigned together in
        // OnParametersSetAsync.
        if (NameValidationContext == null || SymbolValidationContext == null) return true;
        var isNameValid = NameValidationContext.Validate();
        var isSymbolValid = SymbolValidationContext.Validate();
        var isMintValid = MintValidationContext.Validate();
        var result = isNameValid && isSymbolValid && isMintValid;
        if (!result)
        {
            // Union drops repeated messages. For example, if the name is too short and the symbol
            // too long, error holds those two messages separated by CRLF.
            error = string.Join("\r\n",NameValidationContext.GetValidationMessages().Union(SymbolValidationContext.GetValidationMessages()).Union(MintValidationContext.GetValidationMessages()));
            // Re-renders so the inputs pick up their new validation state.
            StateHasChanged();
            return false;
        }
        
        StateHasChanged();
        return true;
    }

}
