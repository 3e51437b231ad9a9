/*
 * A form model over a TokenMetadata. The annotations check the name and symbol, and every setter
 * writes straight to the token and then calls its StateHasChanged, so there is no separate copy to
 * copy back.
 */
using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model.Validators;

/// <summary>Validates the token's editable details; each change is written through to the token, which is then saved.</summary>
public class TokenDetailsValidation
{
    private readonly TokenMetadata _token;

    public TokenDetailsValidation(TokenMetadata token)
    {
        _token = token;
    }

    [Required(ErrorMessage = "Token name is required")]
    [MinLength(3, ErrorMessage = "Token name needs at least 3 characters")]
    public string Name
    {
        // The token's name is kept in its Object field.
        get => _token.Object;
        set { _token.Object = value; _token.StateHasChanged(); }
    }

    /// <summary>
    /// Example: "ETH" and "USDCX" pass, while "ET" and "TOKENS" fail.
    /// </summary>
    [Required(ErrorMessage = "Symbol is required")]
    [StringLength(5, MinimumLength = 3, ErrorMessage = "Symbol needs 3-5 characters")]
    public string Symbol
    {
        get => _token.Symbol;
        set { _token.Symbol = value; _token.StateHasChanged(); }
    }

    /// <summary>
    /// The initial mint and the decimals carry no annotations, so any value, zero or negative
    /// included, is accepted here.
    /// </summary>
    public long InitialMint
    {
        get => _token.InitialSupply;
        set { _token.InitialSupply = value; _token.StateHasChanged(); }
    }

    public int Decimals
    {
        get => _token.Decimals;
        set { _token.Decimals = value; _token.StateHasChanged(); }
    }
}
