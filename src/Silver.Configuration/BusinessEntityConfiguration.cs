/*
 * Gathers the configuration of one business entity: its base-entity and property mappings,
 * methods, searches, triggers and security, together with name, domain, composition, solution, UI
 * name and version strings. It implements IRuleBusinessEntityConfiguration, so it can be passed
 * wherever that interface is asked for. Every list and the Security object are created with the
 * instance, so a new configuration has no null collections.
 */
using System.Collections.Generic;
using Silver.Rules.Interfaces;

namespace Silver.Configuration
{
    public class BusinessEntityConfiguration : IRuleBusinessEntityConfiguration
    {
        public List<BaseEntityConfigurationMapping> BaseEntityMappings { get; set; } = new List<BaseEntityConfigurationMapping>();
        public string Composition { get; set; } = "";
        public string Domain { get; set; } = "";
        public List<BusinessEntityMethod> Methods { get; set; } = new List<BusinessEntityMethod>();
        public string Name { get; set; } = "";
        public List<BusinessEntityPropertyMapping> PropertyMappings { get; set; } = new List<BusinessEntityPropertyMapping>();
        public List<BusinessEntitySearch> Searches { get; set; } = new List<BusinessEntitySearch>();
        public BusinessEntityConfigurationSecurity Security { get; set; } = new BusinessEntityConfigurationSecurity();
        public string SolutionName { get; set; } = "";
        public List<BusinessEntityTrigger> Triggers { get; set; } = new List<BusinessEntityTrigger>();
        public string UiName { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
