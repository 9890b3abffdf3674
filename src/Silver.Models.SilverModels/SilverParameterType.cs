
/*
 * Five parameter kinds; BUSINESS_ENTITY_PROPERTY is zero, so a new SilverParameter holds it.
 */
namespace Silver.Models.SilverModels
{
    public enum SilverParameterType
    {
        BUSINESS_ENTITY_PROPERTY,
        LDAP_SECURITY_PROPERTY,
        LITARAL,
        MODEL_PROPERTY,
        SECURITY_PROPERTY
    }
}
