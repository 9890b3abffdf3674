/*
 * Declares one lookup from a term and two flags, v1 and v2, to text.
 */
using System;

namespace Silver.Core.Interfaces
{
    public interface ITranslation
    {
        string GetTranslation(string englishTerm, bool v1, bool v2);
    }
}
