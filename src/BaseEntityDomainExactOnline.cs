using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Silver.BusinessEntities
{ 
	/// <summary>
	/// Silver BusinessEntity ExactOnline domain helper class
	/// </summary>
	[Serializable]
	public class BaseEntityDomainExactOnline
	{

		/// <summary>
		/// Parameterless constructor so the helper can be created without arguments, for example
		/// during deserialization.
		/// </summary>
		public BaseEntityDomainExactOnline()
		{
			// empty constructor
		}


  }
} 
