namespace Welrodex.App.Model.Services;

/// <summary>A contract standard a workflow can implement: its key, its name in the chooser and its label elsewhere.</summary>
public record InterfaceDefinition(string ItemId, string Name, string Label);
