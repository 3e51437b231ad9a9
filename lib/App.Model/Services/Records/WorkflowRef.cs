namespace Welrodex.App.Model.Services.Records;

/// <summary>A reference to a workflow by its url (API "Workflow/GetRefs?urls="); no part of it is read by the client yet.</summary>
public class WorkflowRef
{
    public string Url { get; set; }
}
