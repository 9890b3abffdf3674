using System.Collections.Generic;
using Silver.Configuration.OleDB;

namespace Silver.Configuration
{
    public class BusinessEntityPropertyMapping
    {
        public BaseEntityPropertyMapping Base { get; set; }
        public string DataStorage { get; set; } = "";
        public string DataType { get; set; } = "";
        public string Domain { get; set; } = "";
        public List<BusinessEntityPropertyExternalLink> ExternalLinks { get; set; } = new List<BusinessEntityPropertyExternalLink>();
        public string FullyQualifiedListPropertyAlias { get; set; } = "";
        public string FullyQualifiedListPropertyName { get; set; } = "";
        public string FullyQualifiedPropertyName { get; set; } = "";
        public bool HideFromUI { get; set; }
        public BasementCallConfiguration HideFromUIBasementCall { get; set; }
        public string HideFromUIFunction { get; set; } = "";
        public BusinessEntityPropertyMappingHideFromUIMethod HideFromUIMethod { get; set; }
        public string Identifier { get; set; } = "";
        public int IdentifierPart { get; set; }
        public BusinessEntityPropertyMappingInput Input { get; set; }
        public bool IsForeignKeySegment { get; set; }
        public BusinessEntityPropertyMappingLabel Label { get; set; }
        public BusinessEntityPropertyMappingList List { get; set; }
        public BusinessEntityPropertyMappingOrder Order { get; set; }
        public int OrdinalPosition { get; set; }
        public bool Promote { get; set; }
        public string PropertyName { get; set; } = "";
        public BusinessEntityPropertyMappingSearch Search { get; set; }
        public BusinessEntityPropertyMappingSource Source { get; set; }
        public string SynchMasterPropertyName { get; set; } = "";
        public string Type { get; set; } = "";
        public BusinessEntityPropertyMappingValidators Validators { get; set; }
    }
}
