/*
 * Holds the domain properties of the OData domain, with the domain type fixed to "OData"; it
 * reports every other properties object as incompatible.
 */
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    public class SilverODataProperties : SilverDomainPropertiesBase
    {
        public SilverODataProperties(string domain, string identifier)
            : base("OData", domain, identifier) 
        { }

        public void GetProperties(SilverSolutionDomainOData domainODataConfig)
        { }

        public override bool Compatible(SilverDomainPropertiesBase propertiesBase)
        {
            return false;
        }
    }
}
