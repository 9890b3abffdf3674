
/*
 * An Error whose constructor sets its type to Fatal after the base constructor runs.
 */
namespace Silver.Core
{
    public class FatalError : Error
    {
        public FatalError(string message) : base(message)
        {
            ErrorType = ErrorType.Fatal;
        }
    }
}
