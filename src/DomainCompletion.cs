/*
 * Completes the ExactOnline "division" setting of a solution's OData domains and writes it back to
 * the application's XML configuration. The constructor stamps each matching user access token with
 * the domain's authorization profile and the solution ID. Execute then asks the ExactOnline API
 * for the user's current division and for the list of divisions. When exactly one division comes
 * back, it stores that Code in the domain's extended properties and records the domain. Save must
 * follow Execute, because it writes only the recorded domains, and errors from every call collect
 * in one shared Errors list.
 */
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Silver.BusinessEntities
{
    public class DomainCompletion
    {
        private string rootDirectory = null;
        /// <summary>
        /// Tokens are matched by Identifier, which must equal a domain Identifier; every identifier
        /// passed to Execute or ExactOnlineDivisions needs a token here.
        /// </summary>
        private List<SilverUserAccessToken> userAccessTokens = null;
        private SilverSolutionConfiguration solutionConfiguration = null;
        private IWebClientExceptionHandler webClientExceptionHandler = null;

        /// <summary>
        /// Filled only by Execute when a domain receives its division; Save writes exactly these
        /// domains, and the list is never cleared, so a second Save rewrites them.
        /// </summary>
        private List<string> completedDomainIdentifiers = new List<string>();
        /// <summary>
        /// Shared by all calls and never cleared; ExactOnlineDivisions compares its count before
        /// and after its requests to tell its own failures apart.
        /// </summary>
        private Errors errors = new Errors();

        public DomainCompletion(string rootDirectory, List<SilverUserAccessToken> userAccessTokens, SilverSolutionConfiguration solutionConfiguration, IWebClientExceptionHandler webClientExceptionHandler)
        {
            this.rootDirectory = rootDirectory;
            this.userAccessTokens = userAccessTokens;
            this.solutionConfiguration = solutionConfiguration;
            this.webClientExceptionHandler = webClientExceptionHandler;

            // Runs before any request: a token naming an ExactOnline domain with a blank
            // AuthorizationProfileId makes the constructor throw InvalidOperationException. Tokens
            // without a matching ExactOnline domain are left unchanged.
            foreach (SilverUserAccessToken token in userAccessTokens)
            {
                SilverSolutionDomainOData domain = solutionConfiguration.Domains.OData.Find(candidate => candidate.Identifier == token.Identifier && candidate.ODataType == "ExactOnline");
                if (domain != null)
                {
                    if (String.IsNullOrWhiteSpace(domain.AuthorizationProfileId))
                    {
                        throw new InvalidOperationException($"ExactOnline domain {domain.Identifier} requires an authorization profile.");
                    }
                    token.AuthorizationProfileId = domain.AuthorizationProfileId;
                    token.SolutionId = solutionConfiguration.ID;
                }
            }
        }

        /// <summary>
        /// Handles identifiers in list order; a failure for one domain is recorded in Errors and
        /// does not stop the rest.
        /// </summary>
        public void Execute(List<string> authorizedDomainIdentifiers)
        {
            foreach (string authorizedDomainIdentifier in authorizedDomainIdentifiers)
            {
                Execute(authorizedDomainIdentifier);
            }
        }

        /// <summary>
        /// Only OData tokens whose domain is of type ExactOnline and has no division yet are
        /// handled; tokens of any other domain pass through the switch without effect.
        /// </summary>
        public void Execute(string authorizedDomainIdentifier)
        {
            // The identifier must match a token, since Domain is read from the result of Find
            // without a null check.
            SilverUserAccessToken userAccessToken = userAccessTokens.Find(t => t.Identifier == authorizedDomainIdentifier);

            switch (userAccessToken.Domain)
            {
                case "OData":
                    SilverSolutionDomainOData domainOData = solutionConfiguration.Domains.OData.Find(d => d.Identifier == authorizedDomainIdentifier);
                    if (domainOData.ODataType == "ExactOnline")
                    {
                        string division = domainOData.ExtendedProperties.Get("division");
                        // A division already present in the configuration means no request is
                        // sent, and the domain is not added for Save.
                        if (division == null || division.Length == 0)
                        {
                            // A null or empty result adds no error here; any failure was already
                            // recorded by ExactOnlineDivisions.
                            List<Dictionary<string, object>> divisions = ExactOnlineDivisions(authorizedDomainIdentifier);
                            if (divisions != null && divisions.Count > 0)
                            {
                                if (divisions.Count == 0)
                                {
                                    errors.Add(new Error(String.Format("Can not determine division for ExactOnline domain {0}", authorizedDomainIdentifier)));
                                }
                                else if (divisions.Count == 1)
                                {
                                    // Example: a single row with Code 123 stores "123";
                                    // Convert.ToString turns a null Code into an empty string.
                                    domainOData.ExtendedProperties.Set("division", Convert.ToString(divisions[0]["Code"]));
                                    // Recording the identifier is what lets Save persist this
                                    // value; the in-memory configuration alone is not written
                                    // back.
                                    completedDomainIdentifiers.Add(domainOData.Identifier);
                                }
                                else
                                {
                                    // With more than one division the property stays unset and
                                    // the domain is not listed for Save.
                                    errors.Add(new Error(String.Format("Can not determine division for ExactOnline domain {0}", authorizedDomainIdentifier)));
                                }
                            }
                        }
                    }
                    break;
            }
            
        }

        /// <summary>
        /// Makes up to two web requests with the domain's token: one for the user's
        /// CurrentDivision, then one listing the divisions. A division already in the configuration
        /// skips the first request and is used directly. Returns the rows of the list request, each
        /// a dictionary keyed by the selected field names. Returns null when the domain is not
        /// ExactOnline OData, when no division is known, or when a request of this call fails.
        /// </summary>
        public List<Dictionary<string, object>> ExactOnlineDivisions(string authorizedDomainIdentifier)
        {
            List<Dictionary<string, object>> divisions = null;
            int earlierErrors = errors.Count;
            SilverUserAccessToken userAccessToken = userAccessTokens.Find(t => t.Identifier == authorizedDomainIdentifier);

            switch (userAccessToken.Domain)
            {
                case "OData":
                    SilverSolutionDomainOData domainOData = solutionConfiguration.Domains.OData.Find(d => d.Identifier == authorizedDomainIdentifier);
                    if (domainOData.ODataType == "ExactOnline")
                    {
                        string division = domainOData.ExtendedProperties.Get("division");
                        if (division == null || division.Length == 0)
                        {
                            try
                            {
                                // Uri resolution follows relative-reference rules: a BaseURL whose
                                // path ends in '/' keeps that path and gets the relative part
                                // appended, otherwise its last path segment is replaced.
                                Uri url= new Uri(new Uri(domainOData.BaseURL), "api/v1/current/Me");
                                BusinessEntities.OData.SilverODataRequestBuilder requestBuilder = new BusinessEntities.OData.SilverODataRequestBuilder(url.ToString(), "");
                                // Only the first returned row is read; a null or empty response
                                // leaves division empty, so the list request is skipped without
                                // adding an error.
                                requestBuilder.AppendSelect("CurrentDivision");

                                Silver.WebServices.ODataWebClientService odataWebClientService = new WebServices.ODataWebClientService(userAccessToken, webClientExceptionHandler);
                                List<Dictionary<string, object>> response = odataWebClientService.ReadJson(requestBuilder.Request());
                                if (response != null && response.Count > 0)
                                {
                                    division = response[0]["CurrentDivision"].ToString();
                                }
                            }
                            catch (Exception exception)
                            {
                                // The exception is not rethrown; the added error alone makes the
                                // count check below skip the list request.
                                errors.Add(new Error("DomainCompletion.ExactOnlineDivision: Can not determine CurrentDivision."));
                            }
                        }

                        // Only an error of this call skips the list request; errors of other
                        // domains do not.
                        if (division != null && division.Length > 0 && errors.Count == earlierErrors)
                        {
                            try
                            {
                                // The division becomes a path segment, e.g. division 123 gives a
                                // base ending in api/v1/123/, with system/Divisions given to the
                                // request builder as the entity path.
                                Uri url = new Uri(new Uri(domainOData.BaseURL), "api/v1/" + division + "/");
                                BusinessEntities.OData.SilverODataRequestBuilder requestBuilder = new BusinessEntities.OData.SilverODataRequestBuilder(url.ToString(), "system/Divisions");
                                requestBuilder.AppendSelect("Hid");
                                requestBuilder.AppendSelect("Code");
                                requestBuilder.AppendSelect("Description");
                                requestBuilder.AppendSelect("CustomerName");
                                // Rows are sorted by CustomerName, then Description, then Hid, all
                                // ascending; Execute uses only the row count and, for a single
                                // row, its Code.
                                requestBuilder.AppendOrderBy("CustomerName", "asc");
                                requestBuilder.AppendOrderBy("Description", "asc");
                                requestBuilder.AppendOrderBy("Hid", "asc");

                                Silver.WebServices.ODataWebClientService odataWebClientService = new WebServices.ODataWebClientService(userAccessToken, webClientExceptionHandler);
                                // The response is returned as-is, including an empty list.
                                divisions = odataWebClientService.ReadJson(requestBuilder.Request());
                            }
                            catch (Exception exception)
                            {
                                errors.Add(new Error("DomainCompletion.ExactOnlineDivision: Can not determine CurrentDivision."));
                            }
                        }
                    }
                    break;
            }

            return divisions;
        }

        /// <summary>
        /// Returns true only when the file was loaded, updated and saved. Any exception is caught
        /// and gives false; one raised before document.Save leaves the file unchanged.
        /// </summary>
        public bool Save()
        {
            bool result = false;

            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(System.IO.Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                // The solution is chosen by its name attribute. If no Solution matches, the lookup
                // gives null, the first completed identifier raises an exception, and Save returns
                // false. With no completed identifiers, the file is loaded and saved without
                // changes.
                XmlNode xmlDomainsNode = document.SelectSingleNode(String.Format("SilverApplication/Solutions/Solution[@name='{0}']/Domains", solutionConfiguration.Name));

                foreach (string identifier in completedDomainIdentifiers)
                {
                    SilverSolutionDomainOData domainOData = solutionConfiguration.Domains.OData.Find(p => p.Identifier == identifier);
                    // Domains without a matching ExactOnline element are skipped without an error.
                    XmlNode xmlDomainODataNode = xmlDomainsNode.SelectSingleNode(String.Format("ExactOnlineDomains/ExactOnline[@identifier='{0}']", identifier));
                    if (xmlDomainODataNode != null && domainOData != null)
                    {
                        /* Look after existing attribute */
                        XmlAttribute xmlAttributeDivision = xmlDomainODataNode.Attributes["division"];
                        // An existing division attribute is overwritten; otherwise a new one is
                        // created and appended to the element.
                        if (xmlAttributeDivision == null)
                        {
                            xmlAttributeDivision = document.CreateAttribute("division");
                            xmlDomainODataNode.Attributes.Append(xmlAttributeDivision);
                        }
                        // Commas are removed before writing, e.g. a stored value 1,234 is written
                        // as 1234.
                        xmlAttributeDivision.Value = domainOData.ExtendedProperties.Get("division").Replace(",", "");
                    }
                }

                document.Save(System.IO.Path.Combine(rootDirectory, "Xml", "SilverApplication.xml"));
                result = true;
            }
            catch (Exception exception)
            {
            }

            return result;
        }

        /// <summary>
        /// Returns the live list, so later additions are visible and changes to it alter what Save
        /// writes.
        /// </summary>
        public List<string> CompletedDomainIdentifiers
        {
            get { return completedDomainIdentifiers; }
        }

        /// <summary>
        /// Holds errors from Execute and ExactOnlineDivisions over the object's lifetime; Save adds
        /// none.
        /// </summary>
        public Errors Errors
        {
            get { return errors; }
        }
    }
}
