/*
 * Declares one factory method that builds a business entity from its configuration, with an
 * add-new flag.
 */
using System;
using Silver.Configuration;
using Silver.BusinessEntities;
using Silver.Cache;
using Silver.Rules;
using Silver.Core;

namespace Silver.BusinessEntities
{
  public interface IControllerMethods
  {
    IBusinessEntity InstantiateBusinessEntity(BusinessEntityConfiguration businessEntityConfig, Boolean addNew);
  }
}
