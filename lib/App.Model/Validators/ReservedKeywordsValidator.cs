namespace Welrodex.App.Model.Validators;

/// <summary>Checks that no property of the workflow has a reserved name.</summary>
public class ReservedKeywordsValidator
{
    private readonly Workflow _workflow;

    public ReservedKeywordsValidator(Workflow workflow)
    {
        _workflow = workflow;
    }

    public bool ValidateProperties(out IList<string> errors)
    {
        errors = _workflow.Properties.Where(x => ReservedKeywords.IsReserved(x.Name))
            .Select(x => $"'{x.Name}' is a reserved keyword, please rename the property.").ToList();
        return !errors.Any();
    }
}
