/*
 * A BaseEntity subtype with no members of its own; its constructor just runs the base constructor.
 */
using System;
using System.Data.OleDb;
using Silver.Core;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class ESERepositoryBaseEntity : BaseEntity
    {
        public ESERepositoryBaseEntity()
            : base()
        {
        }
    }
}
