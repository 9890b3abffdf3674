
/*
 * Three severities; Error is the default that a new Error carries.
 */
namespace Silver.Core
{
    public enum ErrorType
    {
        Error,
        Fatal,
        Warning
    }
}
