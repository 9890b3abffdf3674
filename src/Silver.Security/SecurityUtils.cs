using System;

namespace Silver.Security
{
    public static class SecurityUtils
    {
        public static string HashCode(string result)
        {
            throw new NotImplementedException();
        }
    }
}
