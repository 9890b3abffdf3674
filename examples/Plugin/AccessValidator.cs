
namespace Silver.Basement
{
    /// <summary>
    /// Its name contains "validator": when a session value it asks for is missing, the library
    /// answers false without calling it.
    /// </summary>
    public class AccessValidator : BasementCaller
    {
        public bool IsInternal(string filter)
        {
            return filter == "type=I";
        }
    }
}
