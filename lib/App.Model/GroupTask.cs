using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A task run after a group transition.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(OpenPageTask), "OpenPage")]
[JsonDerivedType(typeof(SaveSessionPropertyTask), "SaveSessionProperty")]
[JsonDerivedType(typeof(WebHookTask), "WebHook")]
public abstract class GroupTask
{
}
