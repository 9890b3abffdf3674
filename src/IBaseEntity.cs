using System;
using System.Collections.Generic;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
  /// <summary>
  /// Instance of a silver base entity
  /// </summary>
  public interface IBaseEntity
  {
    /// <summary>
    /// Fetches this base entity in the context of the given master business entity.
    /// </summary>
    void Fetch(IBusinessEntity masterEntity);

    /// <summary>
    /// Fetch a single instance from the datasource, identified by the specified primarykey value
    /// </summary>
    void Fetch(Object primaryKeyValue);

    String Behaviour { get;}

    bool BehaviourIsMain { get;}

    bool BehaviourIsSynced { get;}

    String Domain { get; }

    /// <summary>
    /// Calculated baseentityproperties
    /// </summary>
    BaseEntityProperties Properties { get; set; }

    /// <summary>
    /// Names of the properties of this base entity that are promoted.
    /// </summary>
    HashSet<string> PromotedProperties { get; }

    /// <summary>
    /// Generic list of error messages, thrown during instantiation
    /// </summary>
    Errors Errors { get; }

    /// <summary>
    /// Mapping of each property to its data domains, including the OData property name and data
    /// type.
    /// </summary>
    BaseEntityPropertyMappings PropertyMappings
    { 
      get;
      set;
    }

    /// <summary>
    /// Its Name is the key used to look up promoted properties on the business entity.
    /// </summary>
    BaseEntityConfigurationMapping Configuration
    {
      get;
      set;
    }

    /// <summary>
    /// Read-Only Property
    /// </summary>
    BaseEntityProperties SystemProperties { get; }

    /// <summary>
    /// Read-Only Property
    /// </summary>
    BaseEntityDomains Domains { get;}

    /// <summary>
    /// Auto instantiate when parent is added
    /// </summary>
    bool AutoCreate { get; set; }
  }
}
