/*
 * Display members of the business entity: the names of its configuration and solution, plus
 * settable display text and a navigation URL.
 */
using Silver.BusinessEntities;
using Silver.BusinessEntities.Interfaces;
using Silver.Configuration;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
    public partial class BusinessEntity : IBusinessEntity, IRuleBusinessEntity
    {
        public string ConfigurationName {
            get {
                return Configuration.Name;
            }
        }

        public string SolutionName {
            // Returns the literal "No solution" when no solution configuration has been assigned.
            get { return this.SolutionConfiguration != null ? this.SolutionConfiguration.Name : "No solution"; }
        }

        public string DisplayText { get; set; }

        public string NavigationUrl { get; set; }
    }
}
