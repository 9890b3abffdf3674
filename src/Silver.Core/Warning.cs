
namespace Silver.Core
{
    /// <summary>
    /// A message that does not make the action fail (callers only count Error and Fatal).
    /// </summary>
    public class Warning : Error
    {
        public Warning(string message) : base(message)
        {
            ErrorType = ErrorType.Warning;
        }
    }
}
