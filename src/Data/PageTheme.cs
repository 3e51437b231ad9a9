/*
 * Holds colours, background image, logo and workflow group for a page's look, as plain settable
 * properties.
 */
using Welrodex.App.Model;

namespace Welrodex.Client.Lib.Data;

public class PageTheme
{
    public string Background { get; set; }
    public string BackgroundImage { get; set; }
    public string Text { get; set; }
    public string Primary { get; set; }
    public string Secondary { get; set; }
    public WorkflowGroupMetadata Group { get; set; }
    public string Logo { get; set; }
}
