/*
 * Pairs a UI name with an optional NavigateURL for a run-time search.
 * BusinessEntityRuntimeSearches is a plain list of them.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    public class BusinessEntityRuntimeSearch
    {

        private string uiName = "";
        private NavigateURL navigateURL = null;
        public BusinessEntityRuntimeSearch()
        {
        }
        public string UiName { get { return uiName; } set { uiName = value; } }
        public NavigateURL NavigateURL { get { return navigateURL; } set { navigateURL = value; } }
    }
    public class BusinessEntityRuntimeSearches : List<BusinessEntityRuntimeSearch> { }
}
