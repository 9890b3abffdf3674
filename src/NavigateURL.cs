/*
 * Builds a navigation URL from a base path and query parameters; parameters come from a URL
 * construction configuration and can take their values from business entity properties.
 * ApplyBusinessEntity and ApplyTargetEntity overwrite parameter values before ToString joins them
 * into a query string. Problems with property names are collected in Errors rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Silver.Core;
using Silver.Configuration;
using System.Web;

namespace Silver.BusinessEntities
{
    public class NavigateURL
    {
        #region private/protected member variables
        
        private string basePath;
        private List<NavigateURLParameter> parameters = new List<NavigateURLParameter>();
        
        private Errors errors = new Errors();

        #endregion
        #region constructors

        public NavigateURL() {}

        /// <summary>
        /// Each configured parameter starts with its configured Value, a literal or a prefixed
        /// property reference; a reference that is never resolved ends up in the URL as written.
        /// </summary>
        public NavigateURL(UrlConstruction configuration) : this()
        {
            /* initialize basePath and parameters from config */
            basePath = configuration.BasePath;
            foreach (UrlConstructionParameter parameter in configuration.Parameters)
            {
                parameters.Add(new NavigateURLParameter(parameter));
            }
        }

        #endregion

        #region public methods
      
        public void ApplyBusinessEntity(IBusinessEntity businessEntity)
        {
            ApplyBusinessEntity(businessEntity, "BusinessEntity:");
        }

        public void ApplyTargetEntity(IBusinessEntity targetEntity)
        {
            ApplyBusinessEntity(targetEntity, "TargetEntity:");
        }

        /// <summary>
        /// Only configuration-backed parameters whose configured value starts with the prefix are
        /// changed. The configured value, not the current Value, is read, so applying another
        /// entity overwrites earlier results. The rest must be a dotted name, e.g.
        /// BusinessEntity:Order.Number looks up Order.Number. A name without a dot, or one not
        /// found, adds an error and leaves the value unchanged; a null entity changes nothing.
        /// </summary>
        public void ApplyBusinessEntity(IBusinessEntity businessEntity, string prefix)
        {
            if (businessEntity != null)
            {
                foreach (NavigateURLParameter parameter in parameters)
                {
                    if (parameter.Config != null)
                    {
                        if (parameter.Config.Value.StartsWith(prefix))
                        {
                            string propertyName = parameter.Config.Value.Replace(prefix, "");
                            if (propertyName.Contains("."))
                            {
                                BusinessEntityProperty property = businessEntity.FindBusinessEntityProperty(propertyName);
                                if (property != null)
                                {
                                    parameter.Value = property.ValueToString;
                                }
                                else
                                {
                                    Errors.Add(new Error("Property name not found: [" + propertyName + "] [NavigateURL.ApplyBusinessEntity]"));
                                }
                            }
                            else
                            {
                                Errors.Add(new Error("FullyQualified name expected: [" + propertyName + "] [NavigateURL.ApplyBusinessEntity]"));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ParseQueryString(String.Empty) yields a collection whose ToString URL-encodes names and
        /// values and joins them with '&amp;', e.g. base path page with id=5 and mode=edit gives
        /// page?id=5&amp;mode=edit. Without parameters the base path is returned alone, with no
        /// '?'.
        /// </summary>
        public override string ToString()
        {
            if (parameters.Count > 0)
            {
                NameValueCollection queryString = HttpUtility.ParseQueryString(String.Empty);
                foreach (NavigateURLParameter parameter in parameters)
                {
                    queryString.Add(parameter.Name, parameter.Value);
                }
                return basePath + "?" + queryString.ToString();
            }
            else return basePath;
        }
        #endregion

        #region public properties
        public string BasePath
        {
            get { return this.basePath; }
            set { basePath = value; }
        }
        public List<NavigateURLParameter> Parameters
        {
            get { return this.parameters; }
        }

        public Errors Errors
        {
            get { return errors; }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a query name and value with the configuration entry it came from; Config is null for
    /// parameters built from a name and value, which ApplyBusinessEntity therefore skips.
    /// </summary>
    public class NavigateURLParameter
    {
        #region private/protected member variables
        private string name;
        private string value;
        private UrlConstructionParameter config = null;
        #endregion

        #region constructors

        public NavigateURLParameter(string name, string value)
        {
            this.name = name;
            this.value = value;
            this.config = null;
        }

        public NavigateURLParameter(UrlConstructionParameter parameter)
        {
            this.name = parameter.Name;
            this.value = parameter.Value;
            this.config = parameter;
        }

        #endregion

        #region public properties
        public string Name
        {
            get { return this.name; }
        }
        /// <summary>
        /// Settable so entity values can replace the configured value, while Name stays fixed after
        /// construction.
        /// </summary>
        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public UrlConstructionParameter Config
        {
            get { return this.config; }
        }
        #endregion
    }
}
