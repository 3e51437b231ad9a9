using System.Text.Json;
using System.Text.Json.Serialization;
using Welrodex.App.Model.Helpers;

namespace Welrodex.App.Model;

/// <summary>
/// Writes a workflow as its spec (indented JSON; states and properties used in several places are
/// written once and referred to by "$ref") and reads it back as a new, independent workflow.
/// </summary>
public class WorkflowSerializer
{
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
    {
        WriteIndented = true,
        ReferenceHandler = ReferenceHandler.Preserve,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() }
    }.ConfigureWelrodexInheritance();

    public string Serialize(Workflow workflow) => JsonSerializer.Serialize(workflow, Options);

    /// <summary>Reads a spec; an unreadable spec throws an exception telling what is wrong.</summary>
    public Workflow Deserialize(string spec, WorkflowFeatures features)
    {
        if (string.IsNullOrWhiteSpace(spec))
            throw new FormatException("The spec is empty.");
        Workflow workflow;
        try
        {
            workflow = JsonSerializer.Deserialize<Workflow>(spec, Options);
        }
        catch (JsonException e)
        {
            throw new FormatException("The spec is not valid: " + e.Message, e);
        }
        if (workflow == null)
            throw new FormatException("The spec holds no workflow.");
        return workflow;
    }
}
