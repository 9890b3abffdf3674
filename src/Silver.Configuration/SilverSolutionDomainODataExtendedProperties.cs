using System;

namespace Silver.Configuration
{
    public class SilverSolutionDomainODataExtendedProperties
    {
        public string Get(string v)
        {
            throw new NotImplementedException();
        }
        public void Set(string v, string division)
        {
            throw new NotImplementedException();
        }
    }
}
