/*
 * Pairs a BusinessEntityProperty with its property configuration, holding both as read/write
 * properties with no further logic.
 */
using Silver.Core;
using System;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessEntityProperty
    {
        /// <summary>
        /// Named with an underscore because base is a C# keyword; it is exposed as Base.
        /// </summary>
        private BusinessEntityProperty _base;
        private Silver.Configuration.SilverBusinessEntityPropertyConfiguration configuration;

        public SilverBusinessEntityProperty()
        {
        }

        /// <summary>
        /// Assigns through the Configuration setter, which stores the value directly in the field.
        /// </summary>
        public SilverBusinessEntityProperty(Silver.Configuration.SilverBusinessEntityPropertyConfiguration config)
        {
            this.Configuration = config;
        }

        public BusinessEntityProperty Base
        {
            get { return this._base; }
            set { this._base = value; }
        }

        public Silver.Configuration.SilverBusinessEntityPropertyConfiguration Configuration
        {
            get { return this.configuration; }
            set { this.configuration = value; }
        }




    }
}
