/*
 * Computes grid positions for a diagram: first the node cells as columns, then each transition as
 * an arrow cell placed by Place. Place puts self links in row -1 and searches downward from row 0
 * or 1 for the first row where the new arrow's column range overlaps no arrow already placed, so
 * the layout depends on the order transitions arrive. The workflow and dapp overloads differ in
 * what the columns are and where arrows come from.
 */
namespace Welrodex.App.Model.Helpers;

/// <summary>
/// Lays a workflow (item, then its states as columns) or a dapp (its pages as columns) out as a grid of
/// sectors. Row 0 holds the columns and arrows between neighbours; longer arrows go to further rows,
/// never overlapping in a row; self links go to row -1.
/// </summary>
public class DiagramDivisor
{
    public IList<Sector> Divide(Workflow workflow, string image) => Divide(workflow, workflow.Transitions, image);

    public IList<Sector> Divide(Workflow workflow, IEnumerable<Transition> transitions, string image)
    {
        var states = workflow.States;
        // Column 0 holds both the item and its image cell, each pointing at the first state, or
        // null when there are no states.
        var sectors = new List<Sector>
        {
            new() { X = 0, Type = SectorType.Item, Text = image, NextState = states.FirstOrDefault() },
            new() { X = 0, Type = SectorType.Image, Text = image, NextState = states.FirstOrDefault() }
        };
        for (var i = 0; i < states.Count; i++)
            sectors.Add(new Sector
            {
                X = i + 1, Type = SectorType.State, State = states[i], Text = states[i].Name,
                NextState = i + 1 < states.Count ? states[i + 1] : null
            });

        // A null state maps to the item column 0; the state at index i maps to column i + 1.
        int Column(State state) => state == null ? 0 : states.IndexOf(state) + 1;
        foreach (var transition in transitions)
        {
            var from = Column(transition.FromState);
            // A transition without a target becomes a self link; a conditional target is placed at
            // the state GetState returns.
            var to = transition.ToState == null ? from : Column(transition.ToState.GetState());
            Place(sectors, from, to, new Sector { Transition = transition, Text = transition.Name });
        }
        return sectors;
    }

    public IList<Sector> Divide(WorkflowGroupMetadata group)
    {
        var pages = group.Pages;
        // Pages take columns from 0 with no item column; a dapp without pages gets a lone End
        // cell.
        var sectors = pages.Select((page, i) => new Sector { X = i, Type = SectorType.State, Page = page, Text = page.Title }).ToList();
        if (!pages.Any())
            sectors.Add(new Sector { Type = SectorType.End });
        // Only OpenPage tasks with a page give arrows; a page missing from the list gives index
        // -1, which Place draws as a self link.
        for (var from = 0; from < pages.Count; from++)
            foreach (var widget in pages[from].GetWidgets())
            foreach (var groupTransition in widget.GetGroupTransitions())
            foreach (var task in groupTransition.Tasks.OfType<OpenPageTask>().Where(x => x.Page != null))
                Place(sectors, from, pages.IndexOf(task.Page), new Sector
                {
                    GroupTransition = groupTransition, Page = pages[from], Widget = widget,
                    Text = groupTransition.Label ?? groupTransition.TransitionName
                });
        return sectors;
    }

    private static void Place(List<Sector> sectors, int from, int to, Sector arrow)
    {
        arrow.Type = SectorType.Transition;
        // Self links and unknown targets stay in row -1 at the source column, with no row search.
        if (to < 0 || to == from)
        {
            arrow.X = from;
            arrow.Y = -1;
            sectors.Add(arrow);
            return;
        }
        // The arrow covers columns X up to end, Span keeping the direction. Example: from 3 to 1
        // gives X 1, Span -2, end 3, starting in row 1.
        arrow.X = Math.Min(from, to);
        arrow.Span = to - from;
        var end = Math.Max(from, to);
        var row = Math.Abs(arrow.Span) == 1 ? 0 : 1;
        // Moves down while an arrow in the row overlaps the half-open range [X, end); touching
        // ranges share a row. Example: with [1, 3) in row 1, a new [2, 4) goes to row 2, while [3,
        // 5) stays in row 1.
        while (sectors.Any(x => x.Type == SectorType.Transition && x.Y == row && x.X < end && arrow.X < x.X + Math.Abs(x.Span)))
            row++;
        arrow.Y = row;
        sectors.Add(arrow);
    }
}
