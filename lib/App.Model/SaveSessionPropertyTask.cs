namespace Welrodex.App.Model;

/// <summary>Stores the id of the item the transition returned in the dapp session.</summary>
public class SaveSessionPropertyTask : GroupTask
{
}
