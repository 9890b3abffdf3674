/*
 * Exposes a read-only set of business entity properties named as security properties.
 */
using Silver.Configuration;
using Silver.BusinessEntities;

namespace Silver.BusinessEntities
{
  public interface ISecurityProperties
  {
    BusinessEntityProperties SecurityProperties { get;}
  }
}
