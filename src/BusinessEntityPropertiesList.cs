/*
 * Declares a serializable list type whose items are whole BusinessEntityProperties collections.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{

    [Serializable()]
	public class BusinessEntityPropertiesList: List<BusinessEntityProperties> {
	}

}
