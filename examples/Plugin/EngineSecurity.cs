
namespace Silver.Basement
{
    /// <summary>
    /// The KeyAccount security pre-check: every user reads key accounts through the configured row filter.
    /// </summary>
    public class EngineSecurity : BasementCaller
    {
        public bool Restricted()
        {
            return true;
        }
    }
}
