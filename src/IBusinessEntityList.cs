/*
 * Declares a list of business entities that GetEntities fills from a search entity, a start row
 * index and a page size. It also exposes the list's configuration, errors, a create-permission
 * check and a select count.
 */
using System;
using System.Collections.Generic;
using Silver.Configuration;
using Silver.Core;
using Silver.Cache;

namespace Silver.BusinessEntities
{
  /// <summary>
  /// Instance of a silver businessentitylist object
  /// </summary>
  public interface IBusinessEntityList : IList<IBusinessEntity>
  {
    String Name { get; set;}

    void GetEntities(IBusinessEntity searchEntity, SilverBusinessObjects businessObjects, int startRowIndex, int pageSize);
    Errors Errors { get;}

    BusinessEntityConfiguration Configuration { get; set; }

    BusinessEntityListConfiguration ListConfiguration
    {
      get;
      set;
    }

    bool CreatePermission();

    int SelectCount { get;}
  }
}
