/*
 * Wraps an IBusinessEntity with its configuration, business objects, linked and matrix lists, and
 * UI state such as selection, index and binding. The configured behaviour can be overridden per
 * instance; IsFaked reports when the override differs, and BehaviourIsMain reads the effective
 * value. Fetch loads data through the wrapped entity and copies its errors, marking the wrapper
 * NotFound when a "Record not found" error appears. GetDataBindStrategy picks a bind strategy from
 * the configured behaviour.
 */
using System;
using System.Collections.Generic;
using Silver.Core;
using Silver.Configuration;
using Silver.Security;
using Silver.Basement;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
	// SilverBusinessEntity
	// A businessentity plus some additional properties for easy use in a user control.

	[Serializable]
	public class SilverBusinessEntity : IRuleSilverBusinessEntity
	{
		/// <summary>
		/// Set only by the Configuration setter, so it stays null after the parameterless
		/// constructor until a configuration is assigned.
		/// </summary>
		private string name;
		private int index = 0;
		
		private bool dataBound = false; 

		private SilverBusinessEntityLists linkedLists;
		private SilverBusinessEntityMatrixLists matrixLists;

		
		private bool active = true;

		private IBusinessEntity businessEntity;

		private SilverBusinessEntityConfiguration configuration;
		private SilverBusinessObjects businessObjects;

		private Errors errors = new Errors();

		private SilverBusinessEntityConfigurationMapping configurationMapping = null;
		
		/// <summary>
		/// An empty string means there is no override, and InstanceBehavior then falls back to
		/// ConfiguredBehavior.
		/// </summary>
		private string instanceBehavior = string.Empty;
		private Dictionary<string, object> fakeTable = new Dictionary<string, object>();

		public SilverBusinessEntity()
		{
		}

		public SilverBusinessEntity (SilverBusinessEntityConfiguration config)
		{
			this.Configuration = config;
		}

		public bool IsSelected { get; set; }
		
		public string Name 
		{
			get 
			{
				return name;
			}
		}

		public bool NotFound { get; set; }

		public SilverBusinessEntityConfiguration Configuration 
		{
			get
			{
				return configuration;
			}
			set
			{
				configuration = value;
				// Setting a null configuration throws NullReferenceException here, because Name is
				// read right after the field is stored.
				name  = configuration.Name;
			}
		}

		public SilverBusinessEntityConfigurationMapping ConfigurationMapping 
		{
			get
			{
				return configurationMapping;
			}
			set
			{
				configurationMapping = value;
			}
		}

		/// <summary>
		/// Without a mapping, lazy loading is off.
		/// </summary>
		public bool UseLazyLoad => ConfigurationMapping?.UseLazyLoad ?? false;
		
		public string ConfiguredBehavior { get; set; }

		public string InstanceBehavior
		{
			get 
			{
				// For example, with ConfiguredBehavior "Main" and no override this returns "Main";
				// after setting "ExtendedListSearch" it returns that instead.
				if (instanceBehavior.Length > 0) return instanceBehavior;
				else return ConfiguredBehavior;
			}
			set 
			{
				instanceBehavior = value;
			}
		}

		public bool BehaviourIsMain => InstanceBehavior == "Main";

		public bool Active
		{
			get 
			{
				return active;
			}
			set 
			{
				active = value;
			}
		}

		/// <summary>
		/// True only for a non-empty override that differs from ConfiguredBehavior, so setting an
		/// override equal to the configured value does not count as faked.
		/// </summary>
		public bool IsFaked => instanceBehavior.Length > 0 && instanceBehavior != ConfiguredBehavior;

		public Dictionary<string, object> FakeTable => fakeTable;

		public IBusinessEntity Data 
		{
			get
			{
				return businessEntity;
			}
			set
			{
				businessEntity = value;
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException if Data does not implement IRuleBusinessEntity.
		/// </summary>
		IRuleBusinessEntity IRuleSilverBusinessEntity.Data => (IRuleBusinessEntity)Data;

		public SilverBusinessEntityLists LinkedLists 
		{
			get
			{
				return linkedLists;
			}
			set
			{
				linkedLists = value;
			}
		}

		public SilverBusinessEntityMatrixLists MatrixLists
		{
			get
			{
				return matrixLists;
			}
			set
			{
				matrixLists = value;
			}
		}

		public Errors Errors
		{
			get
			{
				return errors;
			}
		}

		public SilverBusinessObjects BusinessObjects
		{
			get 
			{
				return businessObjects;
			}
			set 
			{
				businessObjects = value;
			}
		}

		public int Index 
		{
			get 
			{
				return index;
			}
			set 
			{
				index = value;
			}
		}

		public bool Databound 
		{
			get 
			{
				return dataBound;
			}
			set 
			{
				dataBound = value;
			}
		}

		public string SilverUserControlName { get; set; }
		public string EntityNotFoundMessage { get; set; }

		public void Fetch(string primaryKeyValue)
		{

			// The wrapper's businessObjects field is passed through to the entity's Fetch.
			Data.Fetch(primaryKeyValue, businessObjects, null, false, false);
			foreach (Error error in Data.Errors)
			{
				// NotFound is only ever set to true here and is not cleared by a later successful
				// fetch.
				if (error.Message.Contains("Record not found"))
				{
					NotFound = true;
				}
				// Each entity error is copied with a "BusinessEntity [...]" wrapper around its
				// message.
				errors.Add(new Error("BusinessEntity [" + error.Message + "]"));
			}
		}

		public SilverBusinessEntity MakeSearchEntity()
		{
			// The concrete BusinessEntity type is required; this method returns the wrapper itself
			// so calls can be chained.
			if (Data != null) ((BusinessEntity)Data).MakeSearchEntity();
			return this;
		}

		public SilverBusinessEntity MakeSearchEntity(SilverBusinessEntityListConfiguration listConfiguration)
		{
			if (Data != null) ((BusinessEntity)Data).MakeSearchEntity(listConfiguration);
			return this;
		}

		IRuleSilverBusinessEntity IRuleSilverBusinessEntity.MakeSearchEntity()
		{
			return MakeSearchEntity();
		}

		public DataBindStrategy GetDataBindStrategy()
		{
			// The choice uses ConfiguredBehavior, so an instance override does not change the
			// strategy; any other value throws.
			if (ConfiguredBehavior == "Main")
				return new MainDataBindStrategy();
			if (ConfiguredBehavior == "ExtendedListSearch")
				return new ExtendedListSearchDataBindStrategy();
			throw new Exception("Unsupported behaviour [" + InstanceBehavior + "] specified for SilverBusinessEntity [" + Configuration.Name + "]");
		}
	}
}
