namespace Welrodex.Model.Exceptions;

/// <summary>A non-success answer of the service; the message is the one the server sent.</summary>
public class WelrodexException : Exception
{
    public WelrodexException(string message) : base(message)
    {
    }
}
