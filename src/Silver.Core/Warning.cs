
namespace Silver.Core
{
    public class Warning : Error
    {
        public Warning(string message) : base(message)
        {
        }
    }
}
