/*
 * A list of entity lists that numbers each list by its position as it is added.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Silver.BusinessEntities
{
	// SilverBusinessEntityLists collection
	[Serializable]
	public class SilverBusinessEntityLists : List<SilverBusinessEntityList>
	{
		public void Add(SilverBusinessEntityList list)
		{
			// Index equals position: 0, 1 and so on.
			list.Index = this.Count;
			base.Add(list);
		}
	}
}
