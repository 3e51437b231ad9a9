/*
 * A data-annotation attribute that rejects a string which ReservedKeywords treats as reserved.
 * Values that are not strings, and blank strings, pass.
 */
using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model.Validators;

/// <summary>The string may not be a reserved keyword.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ReservedKeywordValidatorAttribute : ValidationAttribute
{
    public ReservedKeywordValidatorAttribute() : base("{0} is a reserved keyword")
    {
    }

    /// <summary>
    /// The result names the member, so the form shows the message beside that field. The message
    /// quotes the entered value.
    /// </summary>
    protected override ValidationResult IsValid(object value, ValidationContext validationContext) =>
        ReservedKeywords.IsReserved(value as string)
            ? new ValidationResult($"'{value}' is a reserved keyword", new[] { validationContext.MemberName })
            : ValidationResult.Success;
}
