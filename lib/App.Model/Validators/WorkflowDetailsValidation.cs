using System.ComponentModel.DataAnnotations;

namespace Welrodex.App.Model.Validators;

/// <summary>The basics form of a workflow; the name is written through to the metadata, its Url made from it.</summary>
public class WorkflowDetailsValidation
{
    private readonly WorkflowMetadata _metadata;

    public WorkflowDetailsValidation(WorkflowMetadata metadata)
    {
        _metadata = metadata;
    }

    [Required(ErrorMessage = "Name is required")]
    [MinLength(3, ErrorMessage = "Name needs at least 3 characters")]
    public string Project
    {
        get => _metadata.Project;
        set
        {
            _metadata.Project = value;
            _metadata.Url = value.GetUrl();
        }
    }
}
