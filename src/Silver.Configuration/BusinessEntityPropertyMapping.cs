/*
 * Describes how one property of a business entity is mapped and shown: its base mapping, storage
 * and data type, names, identifier, and settings for input, label, list, order and search. Several
 * flags come with an optional basement call and a function-name string, as HideFromUI does. The
 * nested Base, Input, Label, List, Order and Search objects are created with the instance, while
 * HideFromUIBasementCall, HideFromUIMethod, Source and Validators start null. PropertyName is the
 * only string here that starts null rather than empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityPropertyMapping
    {
        public BaseEntityPropertyMapping Base { get; set; } = new BaseEntityPropertyMapping();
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
        /// <summary>
        /// Starts at zero, like OrdinalPosition; nothing here checks its range.
        /// </summary>
        public int IdentifierPart { get; set; }
        public BusinessEntityPropertyMappingInput Input { get; set; } = new BusinessEntityPropertyMappingInput();
        public bool IsForeignKeySegment { get; set; }
        public BusinessEntityPropertyMappingLabel Label { get; set; } = new BusinessEntityPropertyMappingLabel();
        public BusinessEntityPropertyMappingList List { get; set; } = new BusinessEntityPropertyMappingList();
        public BusinessEntityPropertyMappingOrder Order { get; set; } = new BusinessEntityPropertyMappingOrder();
        public int OrdinalPosition { get; set; }
        public bool Promote { get; set; }
        public string PropertyName { get; set; }
        public BusinessEntityPropertyMappingSearch Search { get; set; } = new BusinessEntityPropertyMappingSearch();
        public BusinessEntityPropertyMappingSource Source { get; set; }
        public string SynchMasterPropertyName { get; set; } = "";
        public string Type { get; set; } = "";
        public BusinessEntityPropertyMappingValidators Validators { get; set; }
    }
}
