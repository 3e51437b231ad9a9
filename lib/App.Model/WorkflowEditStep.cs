namespace Welrodex.App.Model;

/// <summary>
/// How far a workflow's editing has come. The names are those the step bar (EditorSteps) and the
/// router (GetWorkflowUrl) dispatch on; a name of each pair means the same step.
/// The details page walks Basics, Object and then States (the editor); Deploy follows the editor, so
/// stepping back from it opens the editor again.
/// </summary>
public enum WorkflowEditStep
{
    Basics = 0,
    BasicInformation = Basics,
    Object = 1,
    Compose = Object,
    States = 2,
    Design = States,
    Deploy = 3,
    Review = 4,
    Audit = Review,
    Publish = 5,
    Summary = 6,
    Actions = 7,
    Users = 8
}
