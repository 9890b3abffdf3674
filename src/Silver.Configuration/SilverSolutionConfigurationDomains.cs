/*
 * Three lists of connection entries, one for each source kind. Each starts empty, so callers can
 * add to it without a null check.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class SilverSolutionConfigurationDomains
    {
        public List<SilverSolutionDomainESE> ESE { get; set; } = new List<SilverSolutionDomainESE>();
        public List<SilverSolutionDomainOData> OData { get; set; } = new List<SilverSolutionDomainOData>();
        public List<SilverSolutionDomainOleDB> OleDB { get; set; } = new List<SilverSolutionDomainOleDB>();
    }
}
