using System;

namespace Silver.Core
{
    public class RegexUtilities
    {
        public bool IsValidEmail(string valueToString)
        {
            throw new NotImplementedException();
        }
    }
}
