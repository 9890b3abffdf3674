/*
 * Declares a serializable list type that holds BusinessEntityList items.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{

    [Serializable()]
	public class BusinessEntityLists: List<BusinessEntityList> {
	}

}
