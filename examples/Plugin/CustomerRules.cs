using System;
using System.Threading;
using Silver.Core;

namespace Silver.Basement
{
    /// <summary>
    /// The caller's rules for customers: defaults, method values and the security pre-check.
    /// </summary>
    public class CustomerRules : BasementCaller
    {
        private static int calls;

        public string DefaultName(string userHid)
        {
            return "Customer of user " + userHid;
        }

        public bool IsBlocked(int balance)
        {
            return balance < 0;
        }

        public int Bonus(int balance)
        {
            return balance + 10;
        }

        public string Upper(string text)
        {
            return text.ToUpperInvariant();
        }

        public string Greeting(string name)
        {
            return "Dear " + name + " (" + SolutionName + ")";
        }

        /// <summary>
        /// A new number on every call, so a repeated value shows that the call was not made again.
        /// </summary>
        public int NextNumber()
        {
            return Interlocked.Increment(ref calls);
        }

        public string Fails()
        {
            Errors.Add(new Error("CustomerRules.Fails was asked"));
            return "";
        }
    }
}
