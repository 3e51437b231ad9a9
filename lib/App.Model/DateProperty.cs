/*
 * A date property; its constructor only sets Type to Date.
 */
namespace Welrodex.App.Model;

public class DateProperty : Property
{
    public DateProperty() => Type = PropertyType.Date;
}
