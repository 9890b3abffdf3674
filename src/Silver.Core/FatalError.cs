
namespace Silver.Core
{
    public class FatalError : Error
    {
        public FatalError(string v) : base(v)
        {
        }
    }
}
