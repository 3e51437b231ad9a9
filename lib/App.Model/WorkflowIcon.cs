namespace Welrodex.App.Model;

/// <summary>An icon of a workflow; Icon is the key of the icon_black_/icon_white_{Icon}.svg images.</summary>
public record WorkflowIcon(string Icon, string Name);
