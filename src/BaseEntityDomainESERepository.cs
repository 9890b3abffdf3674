/*
 * Serializable holder for a term identifier, zero by default, used as the ESERepository slot.
 */
using System;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityDomainESERepository
    {
        private int termID = 0;
        public int TermID { get => this.termID; set => this.termID = value; }
    }
}
