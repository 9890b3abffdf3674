using System;
using System.Collections.Generic;
namespace Silver.BusinessEntities
{
	// SilverBusinessEntities collection
	[Serializable]
	public class SilverBusinessEntities : List<SilverBusinessEntity>
	{
	}
}
