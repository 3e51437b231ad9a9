/*
 * Whether a container lays out its children as a row or a column.
 */
namespace Welrodex.App.Model;

public enum LayoutItemDirection
{
    Row,
    Column
}
