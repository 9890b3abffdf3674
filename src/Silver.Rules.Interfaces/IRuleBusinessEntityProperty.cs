
/*
 * Four read-only strings that SilverBusinessRulesUtils writes as XML attributes.
 */
namespace Silver.Rules.Interfaces
{
    public interface IRuleBusinessEntityProperty
    {
        string MappingPropertyName { get; }
        string BaseMappingFullName { get; }
        string MappingDataType { get; }
        string ValueToString { get; }
    }
}
