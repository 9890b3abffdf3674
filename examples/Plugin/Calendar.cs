/*
 * Basement class whose Today returns the current local date.
 */
using System;

namespace Silver.Basement
{
    public class Calendar : BasementCaller
    {
        public DateTime Today()
        {
            return DateTime.Today;
        }
    }
}
