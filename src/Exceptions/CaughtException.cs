namespace Melnoren.Exceptions;

/// <summary>
/// An error that the code raised on purpose, with a code for whoever catches it.
/// </summary>
public class CaughtException : Exception
{
    public CaughtException(string code, string message) : base(message)
    {
        Code = code;
    }

    public string Code { get; }
}
