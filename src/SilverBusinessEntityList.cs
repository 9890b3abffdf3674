using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Silver.Configuration;
using Silver.Core;
using System;
using Silver.Security;
using Silver.Basement;
using Silver.Configuration.OleDB;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
	// SilverBusinessEntityList collection
	[Serializable]
	public class SilverBusinessEntityList : List<SilverBusinessEntity>, IRuleSilverBusinessEntityList
	{
		private BusinessEntityList _base;
		private SilverBusinessEntityListConfiguration configuration;
		private SilverBusinessEntityConfiguration entityConfiguration;
		private SilverBusinessEntity searchEntity;
		private int index = 0;

		private BusinessEntityPropertiesList businessEntityPropertiesList = new BusinessEntityPropertiesList();
		
		private Errors errors = new Errors();
		
		private List<ConstraintBase> constraints = null;
		private List<string> listColumnFields = null;
		
		private bool visible = true;
		
		private bool blocked = false;

		private SilverBusinessEntityListExcludeProperties instanceExcludeProperties = null;
		
		private PrivilegedActions privilegedActions = new PrivilegedActions();

		private List<IDataTableExtender> dataTableExtenders = new List<IDataTableExtender>();

		
		public SilverBusinessEntityList()
		{
		}

		public void GetEntities(SilverBusinessObjects businessObjects)
		{
			if (searchEntity != null)
			{
			}
		}

		/// <summary>
		/// Clears this list, the base list, its parameters and the cached property sets before fetching, so a call
		/// that returns early leaves an empty list.
		/// </summary>
		public void GetEntities(SilverBusinessEntity searchEntity, SilverBusinessObjects businessObjects, int startRowIndex, int pageSize)
		{
			this.searchEntity = searchEntity;
			Clear();
			Base.Clear();
			businessEntityPropertiesList.Clear();

			// With a page cap, any start beyond the last allowed page returns nothing; for example
			// MaxPages 5 and pageSize 20 stop at startRowIndex 100.
			if (configuration.MaxPages > 0 && pageSize > 0)
			{
				if (startRowIndex >= (configuration.MaxPages * pageSize))
				{
					return;
				}
			}

			// Query extension parameters turn the source into a function table, and each parameter
			// value is taken from the search entity property with the matching name.
			if (Configuration.Domains != null && Configuration.Domains.OleDB != null && Configuration.Domains.OleDB.QueryExtensions != null && Configuration.Domains.OleDB.QueryExtensions.Parameters != null && Configuration.Domains.OleDB.QueryExtensions.Parameters.Count > 0)
			{
				Base.IsFunctionTable = true;
				Base.Parameters.Clear();
				foreach (BusinessEntityListQueryExtensionParameter belqep in Configuration.Domains.OleDB.QueryExtensions.Parameters)
				{
					// If no property matches, Find returns null and a null entry is added to the
					// parameters.
					Base.Parameters.Add(searchEntity.Data.Properties.Find(p => p.Mapping.PropertyName == belqep.PropertyName));
				}
			}

			Base.ListConfiguration.ExcludeProperties = InstanceExcludeProperties;

			// When the fetch strategy reports errors, nothing is fetched and those errors are
			// copied into this list instead.
			DataFetchStrategy dataFetchStrategy = DataFetchStrategy.GetDataFetchStrategy(entityConfiguration.Base.SolutionName, configuration);
			if (dataFetchStrategy.Errors.Count == 0)
			{
				Base.MaxPages = configuration.MaxPages;
				Base.PrivilegedActions = privilegedActions;
				Base.DataFetchStrategyComponents = dataFetchStrategy.DataFetchStrategyComponents;
				Base.GetEntities(searchEntity.Data, businessObjects, startRowIndex, pageSize);

				if (Base.Blocked) blocked = true;

				foreach (Error error in Base.Errors)
				{
					errors.Add(error);
				}

				// Records denied to the user are dropped here, so Count and the property list only
				// hold rows the user may see and stay in step index by index.
				foreach (IBusinessEntity be in Base)
				{
					if (!be.AccessDenied)
					{
						SilverBusinessEntity sbe = new SilverBusinessEntity();
						sbe.Configuration = searchEntity.Configuration;
						sbe.BusinessObjects = businessObjects;
						sbe.Data = be;
						sbe.Data.Properties = be.Properties;
						Add(sbe);
						// This keeps one property set per added entity; DataTable reads its column
						// layout from the first entry.
						businessEntityPropertiesList.Add(be.Properties);
					}
				}
			}
			else
			{
				foreach (Error error in dataFetchStrategy.Errors)
				{
					errors.Add(error);
				}
			}
		}

		/// <summary>
		/// Runs the synchronous fetch on a thread-pool thread; nothing here guards against
		/// concurrent use of the same list.
		/// </summary>
		public async Task GetEntitiesAsync(SilverBusinessEntity searchEntity, SilverBusinessObjects businessObjects, int startRowIndex, int pageSize)
		{
			await Task.Run(() =>
			{
				GetEntities(searchEntity, businessObjects, startRowIndex, pageSize);
			});
		}

		void IRuleSilverBusinessEntityList.GetEntities(IRuleSilverBusinessEntity searchEntity, IRuleBusinessObjects businessObjects, int startRowIndex, int pageSize)
		{
			GetEntities((SilverBusinessEntity)searchEntity, (SilverBusinessObjects)businessObjects, startRowIndex, pageSize);
		}

		List<IRuleSilverBusinessEntity> IRuleSilverBusinessEntityList.GetListIRuleBusinessEntity()
		{
			List<IRuleSilverBusinessEntity> returnValue = new List<IRuleSilverBusinessEntity>();
			returnValue.AddRange(ToArray());
			return returnValue;
		}

		/// <summary>
		/// Builds a bindable table with one row per visible entity, plus permission, extender,
		/// method button and helper columns.
		/// </summary>
		public DataTable DataTable()
		{
			// create a new datatable
			DataTable dt = new DataTable();

			// guard against an empty entity list
			if (businessEntityPropertiesList.Count == 0)
			{
				// An empty result gives a table with no columns, so callers cannot rely on column
				// names existing.
				return dt;
			}
			
			// make sure the dataset has a primarykey column
			DataColumn datacolumn = null;

			// start with an EntityIdentifier column
			datacolumn = new DataColumn();
			datacolumn.ColumnName = "EntityIdentifier";
			datacolumn.DataType = typeof(string);
			dt.Columns.Add(datacolumn);
			
			// rights columns
			datacolumn = new DataColumn();
			datacolumn.ColumnName = "BusinessEntityPermission.Update";
			datacolumn.DataType = typeof(bool);
			dt.Columns.Add(datacolumn);

			datacolumn = new DataColumn();
			datacolumn.ColumnName = "BusinessEntityPermission.Delete";
			datacolumn.DataType = typeof(bool);
			dt.Columns.Add(datacolumn);

			// Extenders add their columns before any property columns and later fill each row in
			// the same order.
			foreach (IDataTableExtender iDataTableExtender in dataTableExtenders)
			{
				iDataTableExtender.AddColumns(dt.Columns);
			}

			// prepare for method buttons
			foreach (BusinessEntityRuntimeMethod brm in this[0].Data.Methods)
			{
				datacolumn = new DataColumn();
				datacolumn.ColumnName = "BusinessEntityMethod" + brm.Name + ".ButtonState";
				datacolumn.DataType = typeof(string);
				dt.Columns.Add(datacolumn);
			}

			// Add the columns
			BusinessEntityProperties columnProperties = new BusinessEntityProperties();

			// complicated selection routine (of all entities take all columns that are selected for listing
			// and that columns that are either primary key or listcolumn fields)

			// first create a complete propertylist for all items
			// remember the properties that need to be filled in
			foreach (BusinessEntityProperty bep in businessEntityPropertiesList[0])
			{
				// primary key properties are always included
				if (bep.PrimaryKey)
				{
					columnProperties.Add(bep);
				}
				// next check if the not primary key column is excluded by the configuration
				else if (Configuration.ExcludeProperties.Find(p => p.Name == bep.Mapping.PropertyName) == null)
				{
					// now check whether it is defined as a list column field
					if (listColumnFields != null)
					{
						if (listColumnFields.Contains(bep.Mapping.Base.BaseEntityName + "." + bep.Mapping.PropertyName))				
						{
							columnProperties.Add(bep);
						}
					}
					else if (listColumnFields == null)
					{
						// see if this is a a listcolumn field
						if (bep.Mapping.List.ListColumnField)
						{
							columnProperties.Add(bep);
						}
					}
				}
			}

			foreach (BusinessEntityProperty bep in businessEntityPropertiesList[0])
			{
				// see if it's a column for display
				if (columnProperties.Find(p => p.Mapping.PropertyName == bep.Mapping.PropertyName && p.Mapping.Base.BaseEntityName == bep.Mapping.Base.BaseEntityName) != null)
				{
					// Column names are the base entity name followed by the property name with no
					// separator, for example "Order" and "Date" give "OrderDate".
					datacolumn = new DataColumn(bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName);
					if (bep.PrimaryKey)
					{
						datacolumn.Unique = true;
					}
					else
					{
						datacolumn.Unique = false;
					}

					datacolumn.Caption = bep.Mapping.Label.LabelText;

					// take into account booleans defined as CHAR
					if (bep.Mapping.Base.TreatAsBoolean)
					{
						datacolumn.DataType = typeof(bool);
					}
					else
					{
						// cases for different datatypes or constructions
						switch (bep.Mapping.DataType)
						{
							case "boolean":
								datacolumn.DataType = typeof(bool);
								break;
							case "string":
								datacolumn.DataType = typeof(String);
								break;
							case "int":
								datacolumn.DataType = typeof(int);
								break;
							case "guid":
								datacolumn.DataType = typeof(Guid);
								break;
							case "date":
							case "time":
							case "datetime":
								datacolumn.DataType = typeof(DateTime);
								break;
							case "float":
								datacolumn.DataType = typeof(float);
								break;
							// Other data types keep the DataColumn default type of string.
							default:
								break;
						}
					}

					// now add column
					dt.Columns.Add(datacolumn);

					// and see if there is a nessesary string lookup column	to add to that column
					if (bep.Mapping.Label.LookUp != null)
					{

						// add a lookup column for this xxx(Lookup)
						datacolumn = new DataColumn(bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "Lookup");
						datacolumn.Caption = bep.Mapping.Label.LabelText;
						datacolumn.DataType = typeof(string);
						dt.Columns.Add(datacolumn);
					}

					// and see if there is a nessesary url lookup column	to add to that column
					if (bep.Mapping.Label.UrlConstruction != null)
					{
						// add a lookup column for this xxx(NavigateUrl)
						datacolumn = new DataColumn(bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "NavigateUrl");
						datacolumn.Caption = bep.Mapping.Label.LabelText;
						datacolumn.DataType = typeof(string);
						dt.Columns.Add(datacolumn);
					}

					//Filename fields in database are to be given back as string, some intervention might still be needed
					if (bep.Mapping.Input.ControlType.ToLower() == "silverfileuploader")
					{
						// add a lookup column for this xxx(DownloadFilename)
						datacolumn = new DataColumn(bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "DownloadFilename");
						datacolumn.Caption = bep.Mapping.Label.LabelText;
						datacolumn.DataType = typeof(string);
						dt.Columns.Add(datacolumn);
					}

					//If ControlStyleAttribute defined, add column for data binding
					if (bep.Mapping.Label.ControlStyleAttribute.Length > 0)
					{
						// add a lookup column for this xxx(ControlStyleAttribute)
						datacolumn = new DataColumn(bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "ControlStyleAttribute");
						datacolumn.Caption = bep.Mapping.Label.LabelText;
						datacolumn.DataType = typeof(string);
						dt.Columns.Add(datacolumn);
					}
				}
			}

			// look for a linkedin job
			BusinessEntityProperty foundBep = null;
			foreach (BusinessEntityProperty bep in businessEntityPropertiesList[0])
			{
				foreach (BusinessEntityPropertyExternalLink bpel in bep.Mapping.ExternalLinks)
				{
					if (bpel.ProviderName == "LinkedInContact")
					{
						if (bpel.ExternalSource == "id")
						{
							foundBep = bep;
							// This break exits only the inner loop, so a later matching property
							// replaces the earlier one and the last match wins.
							break;
						}
					}
				}
			}

			// Check if there is a linkedin id field
			if (foundBep != null)
			{
				// check if the column already exists
				if (!dt.Columns.Contains(foundBep.Base.Mapping.BaseEntityName + foundBep.Mapping.PropertyName))
				{
					// add a lookup column for this linkedin id
					DataColumn column = new DataColumn(foundBep.Base.Mapping.BaseEntityName + foundBep.Mapping.PropertyName);
					column.Caption = foundBep.Mapping.Label.LabelText;
					column.DataType = typeof(string);
					dt.Columns.Add(column);
				}
			}

			// now fill the dataset
			if (businessEntityPropertiesList.Count > 0)
			{
				// An exception while filling rows stops the fill, keeps the rows added so far and
				// records the message as an error.
				try
				{
					foreach (SilverBusinessEntity sbe in this)
					{
						// Entities are already filtered on AccessDenied in GetEntities; this check
						// also covers entities added to the list by other code.
						if (!sbe.Data.AccessDenied)
						{
							DataRow objRow = dt.NewRow();
							objRow["EntityIdentifier"] = sbe.Data.EntityIdentifier;

							// look for a linkedin job
							foundBep = null;
							foreach (BusinessEntityProperty bep in sbe.Data.Properties)
							{
								foreach (BusinessEntityPropertyExternalLink bpel in bep.Mapping.ExternalLinks)
								{
									if (bpel.ProviderName == "LinkedInContact")
									{
										if (bpel.ExternalSource == "id")
										{
											foundBep = bep;
											break;
										}
									}
								}
							}

							if (foundBep != null)
							{
								if (foundBep.ValueToString.Length>0)
								{
									// save it as any string
									objRow[foundBep.Base.Mapping.BaseEntityName + foundBep.Mapping.PropertyName] = foundBep.ValueToString;
								}
							}

							// special case: Calculate the update and delete rights for the row.
							objRow["BusinessEntityPermission.Update"] = sbe.Data.UpdatePermission();
							objRow["BusinessEntityPermission.Delete"] = sbe.Data.DeletePermission();

							foreach (IDataTableExtender iDataTableExtender in dataTableExtenders)
							{
								iDataTableExtender.ExtendDataRow(objRow, sbe);
							}

							// Buttons are evaluated only for entities with the same name as the
							// first one; other rows leave their button columns null.
							if (sbe.Name == this[0].Name)
							{
								// special case: Calculate the button enable/disable for the row.
								sbe.Data.PreValidateMethods();
								foreach (BusinessEntityRuntimeMethod brm in sbe.Data.Methods)
								{
									// A passing pre-validation hides the button; any other result
									// leaves an empty state.
									if (brm.PreValidationResult)
									{
										objRow["BusinessEntityMethod" + brm.Name + ".ButtonState"] = "Hide";
									}
									else
									{
										objRow["BusinessEntityMethod" + brm.Name + ".ButtonState"] = "";
									}
								}
							}

							foreach (BusinessEntityProperty bep in sbe.Data.Properties)
							{
								// Only the columns selected above are filled; this filter also uses
								// the row's ListColumnField and HideFromUI, so a selected column can
								// stay null.
								if (columnProperties.Find(p => p.Mapping.PropertyName == bep.Mapping.PropertyName && p.Mapping.Base.BaseEntityName == bep.Mapping.Base.BaseEntityName) != null
									&& (bep.PrimaryKey || (bep.ListColumnField && !bep.HideFromUI && Configuration.ExcludeProperties.Find(p => p.Name == bep.Mapping.PropertyName) == null)))
								{
									// take into account booleans defined as CHAR
									if (bep.Mapping.Base.TreatAsBoolean)
									{
										if (bep.ValueToString == bep.Mapping.Base.BooleanTrueValue)
										{
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName] = true;
										}
										else
										{
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName] = false;
										}
									}
									else
									{
										if (bep.Value != null)
										{
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName] = bep.Value;
										}
										else
										{
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName] = DBNull.Value;
										}
									}

									if (bep.Mapping.Label.LookUp != null)
									{
										// A missing lookup value leaves the Lookup cell null.
										// LookUpFormat "Code" shows only the code, "Both" shows it
										// as "code - text", and any other value shows the text.
										if (bep.LookUpValue != null)
										{
											switch (bep.Mapping.List.LookUpFormat)
											{
												case "Code":
													objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "Lookup"] = bep.LookUpCodeValue;
													break;
												case "Both":
													objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "Lookup"] = bep.LookUpCodeValue + " - " + bep.LookUpValue;
													break;
												default:
													objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "Lookup"] = bep.LookUpValue;
													break;
											}
										}
									}

									if (bep.Mapping.Label.UrlConstruction != null)
									{
										objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "NavigateUrl"] = bep.NavigateUrl;
									}

									if (bep.Mapping.Input.ControlType.ToLower() == "silverfileuploader")
									{
										// With external data storage the value is the stored file
										// name; otherwise the content itself is used, unless it is
										// binary.
										if (bep.Mapping.DataStorage.Length > 0)
										{
											// Filename of the file, to be downloaded
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "DownloadFilename"] = (bep.ValueToString).TrimEnd();
										}
										else
										{
											// Check if content is binary
											string validContent = bep.ValueToString;
											// Binary content converts to the type name
											// "System.Byte[]", so that value gives an empty
											// download name.
											if (validContent == "System.Byte[]")
											{
												objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "DownloadFilename"] = "";
											}
											else
											{
												// Use the content as a string value, to be downloaded
												objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "DownloadFilename"] = (bep.ValueToString).TrimEnd();
											}
										}
									}

									if (bep.Mapping.Label.ControlStyleAttribute.Length > 0)
									{
										if (bep.ControlStyleApplicable)
										{
											// The database output from which the style is determined
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "ControlStyleAttribute"] = bep.Mapping.Label.ControlStyleAttribute;
										}
										else
										{
											objRow[bep.Base.Mapping.BaseEntityName + bep.Mapping.PropertyName + "ControlStyleAttribute"] = "";
										}
									}
								}
							}
							dt.Rows.Add(objRow);
						}
					}
				}
				catch (Exception ex)
				{
					errors.Add(new Error("Error constructing dataTable: " + ex.Message));
				}
			}
			else
			{
				// This branch is never reached, because an empty property list already returned
				// above.
				errors.Add(new Error("No items"));
			}
			return dt;
		}

		public BusinessEntityList Base
		{
			get
			{
				return _base;
			}
			set
			{
				_base = value;
			}
		}

		public SilverBusinessEntityConfiguration EntityConfiguration
		{
			get
			{
				return entityConfiguration;
			}
			set
			{
				entityConfiguration = value;
			}
		}

		public SilverBusinessEntityListConfiguration Configuration
		{
			get
			{
				return configuration;
			}
			set
			{
				configuration = value;
			}
		}

		IRuleSilverBusinessEntityListConfiguration IRuleSilverBusinessEntityList.Configuration => Configuration;

		public SilverBusinessEntityListExcludeProperties InstanceExcludeProperties 
		{
			get 
			{
				// Without an instance override, the configured exclusions apply.
				if (instanceExcludeProperties == null) return Configuration.ExcludeProperties;
				else return instanceExcludeProperties;
			}
			set 
			{
				instanceExcludeProperties = value;
			}
		}

		public BusinessEntityPropertiesList BusinessEntityPropertiesList 
		{
			get
			{
				return businessEntityPropertiesList;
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

		public PrivilegedActions PrivilegedActions
		{
			get
			{
				return privilegedActions;
			}
			set
			{
				privilegedActions = value;
			}
		}

		public List<ConstraintBase> Constraints 
		{
			get
			{
				return constraints;
			}
			set
			{
				constraints = value;
			}
		}


		public List<IDataTableExtender> DataTableExtenders 
		{
			get
			{
				return dataTableExtenders;
			}
			set
			{
				dataTableExtenders = value;
			}
		}

		public List<string> ListColumnFields 
		{
			get 
			{
				return listColumnFields;
			}
			set 
			{
				listColumnFields= value;
			}
		}

		public Errors Errors 
		{
			get 
			{
				return errors;
			}
		}

		public bool Visible 
		{
			get 
			{
				return visible;
			}
			set 
			{
				visible = value;
			}
		}

		public bool Blocked 
		{
			get 
			{
				return blocked;
			}
			set 
			{
				blocked = value;
			}
		}
	}
}
