/*
 * Builds the filter and sort settings for lookup queries. SilverLookUpFilter holds a property
 * name, a value and an optional operator, taken either from arguments or from an XML Filter
 * element. SilverLookUpFilters is a list of these filters. It can be filled from XML, or by
 * PrepareForBrowser, which turns configured where-appends, a selected ID and typed search text
 * into filters. The list also carries paging values, and CalcHashCode folds every filter into one
 * number. SilverLookUpOrderByList collects order-by entries, and its direction defaults to
 * ascending.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using Silver.Configuration;

namespace Silver.BusinessEntities
{
    public class SilverLookUpFilter
    {
        private string propertyName;
        private string propertyValue;
        /// <summary>
        /// Defaults to an empty string, so the two-argument constructor and XML filters without an
        /// operator attribute give "" rather than null, which CalcHashCode relies on when it calls
        /// GetHashCode.
        /// </summary>
        private string _operator = "";

        public SilverLookUpFilter(String propertyName, String propertyValue)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
        }

        public SilverLookUpFilter(String propertyName, String propertyValue, String _operator)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
            this._operator = _operator;
        }

        /// <summary>
        /// The name and value attributes must both exist, because their Value is read without a
        /// null check; the operator attribute is optional.
        /// </summary>
        public SilverLookUpFilter(XmlNode nodLookUpFilter)
        {
            propertyName = nodLookUpFilter.Attributes["name"].Value;
            propertyValue = nodLookUpFilter.Attributes["value"].Value;
            if (nodLookUpFilter.Attributes["operator"] != null)
                _operator = nodLookUpFilter.Attributes["operator"].Value;

        }

        public String PropertyName
        {
            get
            {
                return propertyName;
            }
        }

        public String PropertyValue
        {
            get
            {
                return propertyValue;
            }
        }

        public String Operator
        {
            get
            {
                return _operator;
            }
        }

        /// <summary>
        /// This is a case-sensitive prefix test on the name, and a null name throws.
        /// </summary>
        public Boolean IsSecurityProperty
        {
            get
            {
                return this.propertyName.StartsWith("SilverSession.");
            }
        }
        public Boolean IsBusinessEntityProperty
        {
            get
            {
                return this.propertyName.StartsWith("BusinessEntityProperty:");
            }
        }
    }


    public class SilverLookUpFilters : List<SilverLookUpFilter>
    {
        /// <summary>
        /// Only the constructor taking it sets this field. PrepareForBrowser reads it whenever a
        /// where-append starts with SilverSession., and the other constructors leave it null.
        /// </summary>
        private BusinessEntityProperties securityProperties;

        /// <summary>
        /// The paging values are only stored here, and nothing in this class reads them.
        /// </summary>
        private int maxRows = 0;
        private int skip;
        private int pageNumber;
        private int pageSize;

        public SilverLookUpFilters()
        {
        }

        public SilverLookUpFilters(BusinessEntityProperties securityProperties)
        {
            this.securityProperties = securityProperties;
        }

        /// <summary>
        /// A null node gives an empty list, and only child elements named Filter are read.
        /// </summary>
        public SilverLookUpFilters(XmlNode nodLookUpFilters)
        {
            if (nodLookUpFilters != null)
            {
                foreach (XmlNode nodLookUpFilter in nodLookUpFilters.SelectNodes("Filter"))
                {
                    this.Add(new SilverLookUpFilter(nodLookUpFilter));
                }
            }
        }

        public void PrepareForBrowser(LookUpConfiguration lookUpConfig, string selectedID, string masterProperties, string dataKeyFilter, string displayCodeFilter, string displayDataFilter)
        {
            LookUpDomainBase lookUpDomainBase = lookUpConfig.LookUpDomainBase;

            // Each entry is expected as name:value, and entries are lowercased before splitting,
            // e.g. "CustomerID:42;Region:North" gives "customerid:42" and "region:north".
            string[] masterPropertiesArray = masterProperties.ToLower().Split(';');

            foreach (LookUpQueryExtensionsWhereAppend whereAppend in lookUpDomainBase.QueryExtensions.Where.Appends)
            {
                if (whereAppend.FieldValueFunction.Trim().Length > 0)
                {
                    if (whereAppend.FieldValueFunction.StartsWith("SilverSession.", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // For example "SilverSession.UserID" becomes "UserID", which must equal a
                        // mapping's PropertyName exactly; if nothing matches, no filter is added.
                        string securityPropertyName = whereAppend.FieldValueFunction.Substring("SilverSession.".Length);
                        BusinessEntityProperty businessEntityProperty = securityProperties.Find(delegate (BusinessEntityProperty p) { return p.Mapping.PropertyName == securityPropertyName; });
                        if (businessEntityProperty != null)
                        {
                            this.Add(new SilverLookUpFilter(whereAppend.FieldValueFunction, businessEntityProperty.ValueToString));
                        }
                    }
                    if (whereAppend.FieldValueFunction.StartsWith("BusinessEntityProperty:", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // For example "BusinessEntityProperty:CustomerID" becomes "customerid", so
                        // the entry "customerid:42" yields the value "42". Only the first matching
                        // entry is used, and its value is already lowercased.
                        string propertyName = whereAppend.FieldValueFunction.Replace("BusinessEntityProperty:", "").ToLower();
                        foreach (string masterProperty in masterPropertiesArray)
                        {
                            if (masterProperty.StartsWith(propertyName + ":"))
                            {
                                this.Add(new SilverLookUpFilter(whereAppend.FieldValueFunction, masterProperty.Substring(propertyName.Length + 1)));
                                break;
                            }
                        }
                    }

                }
            }

            // A non-empty selected ID takes precedence, so the data key filter is ignored whenever
            // one is given.
            if (selectedID != null && selectedID.Length > 0)
            {
                this.Add(new SilverLookUpFilter("SelectedID", selectedID, "EQ"));
            }
            else if(dataKeyFilter.Length > 0)
            {
                // Keys of type guid or int are compared exactly with EQ, and any other key type is
                // matched with Contains.
                switch (lookUpDomainBase.DataKeyDataType.ToLower())
                {
                    case "guid":
                        this.Add(new SilverLookUpFilter(lookUpDomainBase.DataKeyColumnName, dataKeyFilter, "EQ"));
                        break;
                    case "int":
                        this.Add(new SilverLookUpFilter(lookUpDomainBase.DataKeyColumnName, dataKeyFilter, "EQ"));
                        break;
                    default:
                        this.Add(new SilverLookUpFilter(lookUpDomainBase.DataKeyColumnName, dataKeyFilter, "Contains"));
                        break;
                }
            }
            
            // The code and data filters are independent, so both can be added, each only when its
            // column is configured and text was typed.
            if (lookUpDomainBase.DisplayCodeColumnName.Length > 0 && displayCodeFilter.Length > 0)
            {
                this.Add(new SilverLookUpFilter(lookUpDomainBase.DisplayCodeColumnName, displayCodeFilter, "Contains"));
            }

            if (lookUpDomainBase.DisplayDataColumnName.Length > 0 && displayDataFilter.Length > 0)
            {
                this.Add(new SilverLookUpFilter(lookUpDomainBase.DisplayDataColumnName, displayDataFilter, "Contains"));
            }

        }

        /// <summary>
        /// The result depends on order, so the same filters added in a different order hash
        /// differently, and the paging values are not included. Arithmetic wraps on overflow in the
        /// default unchecked context. A null name or value throws.
        /// </summary>
        public int CalcHashCode()
        {
            int hash = 17;
            foreach (SilverLookUpFilter filter in this)
            {
                hash = hash * 23 + filter.PropertyName.GetHashCode();
                hash = hash * 23 + filter.Operator.GetHashCode();
                hash = hash * 23 + filter.PropertyValue.GetHashCode();
            }
            return hash;
        }

        public int MaxRows
        {
            get { return maxRows; }
            set { maxRows = value; }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        public int Skip
        {
            get { return skip; }
            set { skip = value; }
        }

        public int PageSize
        {
            get { return pageSize; }
            set { pageSize = value; }
        }
    }

    public class SilverLookUpOrderByList
    {
        private LookUpQueryExtensionsOrderByAppends orderByList = new LookUpQueryExtensionsOrderByAppends();

        public SilverLookUpOrderByList()
        {
        }
        public SilverLookUpOrderByList(string fieldName)
        {
            this.Add(fieldName, QueryOrderByDirections.ASC);
        }
        public SilverLookUpOrderByList(string fieldName, string direction)
        {
            // Any direction other than "DESC", ignoring case, becomes ascending, e.g. "desc" gives
            // DESC while "down" gives ASC. A null direction throws.
            this.Add(fieldName, direction.ToUpper() == "DESC" ? QueryOrderByDirections.DESC : QueryOrderByDirections.ASC);
        }

        public void Add(string fieldName)
        {
            this.Add(fieldName, QueryOrderByDirections.ASC);
        }
        public void Add(string fieldName, string direction)
        {
            this.Add(fieldName, direction.ToUpper() == "DESC" ? QueryOrderByDirections.DESC : QueryOrderByDirections.ASC);
        }
        /// <summary>
        /// Returns the live list held by this object, so additions made through it show up here
        /// too.
        /// </summary>
        public LookUpQueryExtensionsOrderByAppends OrderByList
        {
            get { return orderByList; }
        }
        /// <summary>
        /// Every public Add and constructor ends here, and each call appends one entry in call
        /// order.
        /// </summary>
        private void Add(string fieldName, QueryOrderByDirections direction)
        {
            LookUpQueryExtensionsOrderByAppend orderByAppend = new LookUpQueryExtensionsOrderByAppend();
            orderByAppend.FieldName = fieldName;
            orderByAppend.Direction = direction;
            orderByList.Add(orderByAppend);
        }
    }
}
