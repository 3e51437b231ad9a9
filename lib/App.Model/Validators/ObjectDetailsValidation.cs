using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model.Validators;

/// <summary>The object form of a workflow; the name is written through to the metadata.</summary>
public class ObjectDetailsValidation
{
    private readonly WorkflowMetadata _metadata;

    public ObjectDetailsValidation(WorkflowMetadata metadata)
    {
        _metadata = metadata;
    }

    [Required(ErrorMessage = "Object name is required")]
    [ReservedKeywordValidator]
    public string Object
    {
        get => _metadata.Object;
        set => _metadata.Object = value;
    }
}
