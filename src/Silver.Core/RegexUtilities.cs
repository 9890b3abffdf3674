using System;
using System.Text.RegularExpressions;

namespace Silver.Core
{
    public class RegexUtilities
    {
        // local part @ domain with at least one dot; no quotes, spaces or angle brackets, since
        // callers put the address into an HTML attribute.
        private static readonly Regex emailRegex = new Regex(
            @"^[A-Za-z0-9!#$%&*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&*+/=?^_`{|}~-]+)*@[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?(\.[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?)+$",
            RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(250));

        public bool IsValidEmail(string valueToString)
        {
            if (string.IsNullOrEmpty(valueToString))
            {
                return false;
            }
            try
            {
                return emailRegex.IsMatch(valueToString);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }
    }
}
