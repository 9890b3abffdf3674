/*
 * Groups one optional settings object per data source. BaseEntity's Configuration setter fills
 * only the slot whose name matches the configured domain string, so the other slots stay null
 * unless assigned directly. Code reading a slot must therefore null-check it for any domain other
 * than the configured one.
 */
using System;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityDomains
    {
        private BaseEntityDomainESERepository eSERepository;
        private BaseEntityDomainESCRepository eSCRepository;
        private BaseEntityDomainOleDB oleDB;
        private BaseEntityDomainOData oData;
        private BaseEntityDomainESE ese;

        public BaseEntityDomainESERepository ESERepository { get => this.eSERepository; set => this.eSERepository = value; }
        public BaseEntityDomainESCRepository ESCRepository { get => this.eSCRepository; set => this.eSCRepository = value; }
        public BaseEntityDomainOleDB OleDB { get => this.oleDB; set => this.oleDB = value; }
        public BaseEntityDomainOData OData { get => this.oData; set => this.oData = value; }
        public BaseEntityDomainESE ESE { get => this.ese; set => this.ese = value; }
    }
}
