/*
 * Sends create, update and retrieve requests for a base entity to a remote repository service as
 * XML over HTTP POST, and reads the XML replies. Create, Update and OldRetrieve each build a
 * message from a NewRequest…Message helper (all built on NewRequestDocument), fill it from this
 * object's configuration and from the entity's own configuration, post it, clean and parse the
 * reply through GetESERepositoryResponseDocument, then look for an executionResult attribute. Most
 * failures inside the exchange are recorded in the shared Errors collection instead of being
 * thrown, and nothing in this class clears that collection. Retrieve reads straight from a
 * database through an OleDB business object when an OleDB connection string is configured, and
 * otherwise falls back to the HTTP path. Configuration must be assigned before any request method
 * runs, because each of them reads it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Xml.Serialization;

using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using Silver.Configuration;

namespace Silver.BusinessEntities
{
	/// <summary>
	/// Serializable, but configuration and mapper are marked NonSerialized, so a deserialized
	/// instance has a null configuration until Configuration is assigned again.
	/// </summary>
	[Serializable]
	public class SilverESERepositoryBusinessObject : ISilverBusinessObject
	{
		#region variables

		/// <summary>
		/// Set directly through Name, or copied from the configuration's Name whenever
		/// Configuration is assigned.
		/// </summary>
		private string name;
        private string configurationServiceAddress;
		/// <summary>
		/// Errors from every call accumulate here in order; a caller that reuses an instance sees
		/// errors from earlier calls as well.
		/// </summary>
		protected Errors errors = new Errors();
		protected bool success;
		[NonSerialized]
		protected BusinessObjectConfiguration configuration;
		[NonSerialized]
		private DataBinder mapper;

		private BusinessEntityProperties securityProperties;
		private IUserAccessTokenProvider userAccessTokenProvider;

		#endregion

		#region constructor

		/// <summary>
		/// Leaves configuration and mapper null; Configuration has to be set before Create, Update
		/// or Retrieve, which all dereference it.
		/// </summary>
		public SilverESERepositoryBusinessObject()
		{			
		}

		/// <summary>
		/// Assigns through the Configuration property so that name is copied too; a null config
		/// throws NullReferenceException inside that setter.
		/// </summary>
		public SilverESERepositoryBusinessObject(BusinessObjectConfiguration config)
		{
			mapper        = new DataBinder();
			this.Configuration = config;
		}
		#endregion

		#region methods

		/// <summary>
		/// Returns true only when the reply has no Errors/Error nodes and its
		/// Response/BaseEntity/Create node carries executionResult equal to "true" in any letter
		/// case; every other outcome returns false and adds at least one Error. Failures that
		/// happen before the try block, such as a malformed service address or a failure to open
		/// the request stream, reach the caller as exceptions.
		/// </summary>
		public bool Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
		{
			// This local hides the success field, so the field is not changed by Create.
			bool success = false;

			// The endpoint comes from the entity's configuration, while the Request attributes
			// below come from this object's configuration, so both must be populated.
			Uri serverUri = new Uri(baseEntity.Configuration.BaseEntity.Domains.ESERepository.ServiceAddress);

			// The skeleton is SilverEntityServerMessage/Request/BaseEntity, and the two Request
			// attributes already exist with empty values.
			XmlDocument xmlCreateMessage = NewRequestBaseEntityCreateMessage();
			XmlNode crudEntity = xmlCreateMessage.DocumentElement.SelectSingleNode("Request/BaseEntity");

			// The operation is named by this child element; the reply is later searched under the
			// same element name.
			XmlNode crudNode = xmlCreateMessage.CreateElement("Create");
			crudEntity.AppendChild(crudNode);

			XmlAttribute CrudNameAttribute = xmlCreateMessage.CreateAttribute("name");
			XmlAttribute CrudDomainAttribute = xmlCreateMessage.CreateAttribute("domain");
			XmlAttribute CrudVersionAttribute = xmlCreateMessage.CreateAttribute("version");
			// The attributes are appended empty first, because the name-indexed assignments below
			// return null for attributes that do not exist yet.
			crudEntity.Attributes.Append(CrudNameAttribute);
			crudEntity.Attributes.Append(CrudDomainAttribute);
			crudEntity.Attributes.Append(CrudVersionAttribute);
      // These attributes exist only because the message helper created them; without them the
      // indexer returns null and this line throws.
      xmlCreateMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = this.configuration.Domains.ESERepository.SilverConfigurationServerAddress;
			xmlCreateMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = this.configuration.Domains.ESERepository.SilverBusinessControllerConfigurationFileName;
			crudEntity.Attributes["name"].Value = baseEntity.Configuration.BaseEntity.Name;
			crudEntity.Attributes["domain"].Value = baseEntity.Configuration.BaseEntity.Domain;
			crudEntity.Attributes["version"].Value = baseEntity.Configuration.BaseEntity.Version;

			// BusinessEntity sits beside the Create element under BaseEntity, not inside it.
			XmlNode createBusinessEntity = xmlCreateMessage.CreateElement("BusinessEntity");
			crudEntity.AppendChild(createBusinessEntity);
			XmlAttribute businessEntityAttributeName = xmlCreateMessage.CreateAttribute("name");
			XmlAttribute businessEntityAttributeVersion = xmlCreateMessage.CreateAttribute("version");
			businessEntityAttributeName.Value = businessEntity.Configuration.Name;
			businessEntityAttributeVersion.Value = businessEntity.Configuration.Version;
			createBusinessEntity.Attributes.Append(businessEntityAttributeName);
			createBusinessEntity.Attributes.Append(businessEntityAttributeVersion);

			XmlNode createBusinessEntityProperties = xmlCreateMessage.CreateElement("Properties");
			createBusinessEntity.AppendChild(createBusinessEntityProperties);

			// Every business property is sent, including those whose value is empty, and each is
			// identified by its fully qualified name and not by a short name.
			foreach (BusinessEntityProperty property in businessEntity.Properties)
			{
				XmlElement createBusinessEntityProperty = xmlCreateMessage.CreateElement("Property");
				createBusinessEntityProperties.AppendChild(createBusinessEntityProperty);

				XmlAttribute createBusinessEntityPropertyAttributeFullyQualifiedName = xmlCreateMessage.CreateAttribute("fullyQualifiedName");
				createBusinessEntityPropertyAttributeFullyQualifiedName.Value = property.Mapping.FullyQualifiedPropertyName;
				createBusinessEntityProperty.Attributes.Append(createBusinessEntityPropertyAttributeFullyQualifiedName);

				XmlAttribute createBusinessEntityPropertyAttributeValue = xmlCreateMessage.CreateAttribute("value");
				createBusinessEntityPropertyAttributeValue.Value = property.ValueToString;
				createBusinessEntityProperty.Attributes.Append(createBusinessEntityPropertyAttributeValue);
			}

			XmlNode createBaseEntityProperties = xmlCreateMessage.CreateElement("Properties");
			crudNode.AppendChild(createBaseEntityProperties);

			foreach (BaseEntityProperty property in baseEntity.Properties)
			{
				// Base properties with a null Value are left out of the message entirely, so the
				// service never sees them.
				if (property.Value != null)
				{
					XmlNode createProperty = xmlCreateMessage.CreateElement("Property");
					createBaseEntityProperties.AppendChild(createProperty);
					XmlAttribute createPropertyAttributeName = xmlCreateMessage.CreateAttribute("name");
					createPropertyAttributeName.Value = property.Name;
					XmlAttribute createPropertyAttributeValue = xmlCreateMessage.CreateAttribute("value");
					// The data type is lowercased before the comparison, so a mapping type of
					// "DateTime" or "DATETIME" also takes this branch.
					if (property.Mapping.DataType.ToLower() == "datetime")
					{
						// A date property whose text is blank keeps an empty value attribute.
						// Otherwise Value must be a boxed DateTime, or the cast throws
						// InvalidCastException outside the try block.
						if (property.ValueToString.Trim().Length > 0)
						{
							// Sent as two-digit day, month and four-digit year separated by
							// dashes, followed by 24-hour time, whatever the current culture is.
							createPropertyAttributeValue.Value = ((DateTime)property.Value).ToString("dd-MM-yyyy HH:mm:ss");
						}
					}
					else
					{
						createPropertyAttributeValue.Value = property.ValueToString;
					}
					// The value attribute is always appended, even when it was left empty, so
					// every Property element carries both a name and a value.
					createProperty.Attributes.Append(createPropertyAttributeName);
					createProperty.Attributes.Append(createPropertyAttributeValue);
				}
			}

			HttpWebRequest request;
			request = (HttpWebRequest)WebRequest.Create(serverUri);
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;) chromeframe/6.0.472.41";
			request.Method = "POST";
			request.UseDefaultCredentials = true;
			// The length is the UTF-8 byte count without a byte-order mark, which matches what the
			// default StreamWriter writes. For example, "é" counts as 2 bytes, so a character
			// count would be too short.
			request.ContentLength = new UTF8Encoding(false).GetByteCount(xmlCreateMessage.OuterXml.ToString());
			request.ContentType = "text/xml";
			// Writing happens outside the try block, so a network failure at this point is thrown
			// to the caller rather than recorded in Errors.
			StreamWriter writer = new StreamWriter(request.GetRequestStream());
			writer.Write(xmlCreateMessage.OuterXml.ToString());
			// Closing flushes the body and closes the request stream; this must happen before
			// GetResponse, or the request is never completed.
			writer.Close();
			try
			{
				// An HTTP error status makes GetResponse throw WebException, which the catch below
				// turns into a prefixed Error.
				WebResponse response = request.GetResponse();
				StreamReader responseReader = new StreamReader(response.GetResponseStream());
				string receivedFromESERepository = responseReader.ReadToEnd();
				response.Close();

				// Malformed reply XML throws XmlException here, and it is caught below like any
				// other failure.
				XmlDocument eseDocument = GetESERepositoryResponseDocument(receivedFromESERepository);

				XmlNodeList eseErrors = eseDocument.DocumentElement.SelectNodes("Errors/Error");

				// Any error reported by the service ends the call with false, and the Response
				// node is not examined at all.
				if (eseErrors.Count > 0)
				{
					foreach (XmlNode nodError in eseErrors)
					{
						this.errors.Add(new Error(nodError.InnerText));
					}
				}
				else
				{
					XmlNode eseResponse = eseDocument.DocumentElement.SelectSingleNode("Response");

					if (eseResponse != null)
					{
						XmlNode eseResponseBaseEntity = eseResponse.SelectSingleNode("BaseEntity");
						if (eseResponseBaseEntity != null)
						{
							XmlNode nodCreate = eseResponseBaseEntity.SelectSingleNode("Create");
							// If the reply has no Create node, or that node has no executionResult
							// attribute, a NullReferenceException is thrown and recorded by the
							// catch.
							if (nodCreate.Attributes["executionResult"].Value.ToLower() == "true")
							{
								success = true;
							}
							else
							{
								success = false;
								this.errors.Add(new Error("Execution failed for method Create"));
							}
						}
						else
						{
							this.errors.Add(new Error("Response message does not contain a BaseEntity node"));
						}
					}
					else
					{
						this.errors.Add(new Error("No Response-node in eseDocument"));
					}
				}
			}
			catch (Exception eCreate)
			{
				// The exception message is stored with the class and method name as a prefix, and
				// the method still returns false.
				this.errors.Add(new Error("SilverESERepositoryBusinessObject.Create: " + eCreate.Message));
			}
			return success;
		}

		/// <summary>
		/// Builds a Retrieve message in which each non-null property of searchEntity becomes an
		/// equality criterion, posts it, and copies the returned property values into a fresh
		/// BaseEntity built from searchEntity's configuration. The entity is returned even when the
		/// call fails, possibly with no properties filled, so callers must check Errors to tell a
		/// failure from an empty result.
		/// </summary>
		public IBaseEntity OldRetrieve(IBaseEntity searchEntity, BaseEntityProperties parameters)
		{
			BaseEntity correspondingBaseEntity = null;

			XmlDocument xmlSelectMessage = NewRequestBaseEntityRetrieveMessage();
			XmlNode selectEntity = xmlSelectMessage.DocumentElement.SelectSingleNode("Request/BaseEntity");

			XmlNode selectNode = xmlSelectMessage.CreateElement("Retrieve");
			selectEntity.AppendChild(selectNode);

			XmlAttribute SelectNameAttribute = xmlSelectMessage.CreateAttribute("name");
			XmlAttribute SelectDomainAttribute = xmlSelectMessage.CreateAttribute("domain");
			XmlAttribute SelectVersionAttribute = xmlSelectMessage.CreateAttribute("version");
			selectEntity.Attributes.Append(SelectNameAttribute);
			selectEntity.Attributes.Append(SelectDomainAttribute);
			selectEntity.Attributes.Append(SelectVersionAttribute);

			//Properties of communication
			xmlSelectMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = this.configuration.Domains.ESERepository.SilverConfigurationServerAddress;
			xmlSelectMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = this.configuration.Domains.ESERepository.SilverBusinessControllerConfigurationFileName;
			selectEntity.Attributes["name"].Value = searchEntity.Configuration.BaseEntity.Name;
			selectEntity.Attributes["domain"].Value = searchEntity.Configuration.BaseEntity.Domain;
			selectEntity.Attributes["version"].Value = searchEntity.Configuration.BaseEntity.Version;

			XmlNode selectSearchProperties = xmlSelectMessage.CreateElement("Properties");
			selectNode.AppendChild(selectSearchProperties);

			// Only properties with a non-null Value become criteria, and the same date formatting
			// as in Create is applied to them.
			foreach (BaseEntityProperty property in searchEntity.Properties)
			{
				if (property.Value != null)
				{
					XmlNode selectProperty = xmlSelectMessage.CreateElement("Property");
					selectSearchProperties.AppendChild(selectProperty);
					XmlAttribute selectPropertyAttributeName = xmlSelectMessage.CreateAttribute("name");
					selectPropertyAttributeName.Value = property.Name;
					XmlAttribute selectPropertyAttributeValue = xmlSelectMessage.CreateAttribute("value");
					if (property.Mapping.DataType.ToLower() == "datetime")
					{
						if (property.ValueToString.Trim().Length > 0)
						{
							selectPropertyAttributeValue.Value = ((DateTime)property.Value).ToString("dd-MM-yyyy HH:mm:ss");
						}
					}
					else
					{
						selectPropertyAttributeValue.Value = property.ValueToString;
					}
					XmlAttribute selectPropertyAttributeOperator = xmlSelectMessage.CreateAttribute("operator");
					// Every criterion uses the EQ operator; this request form has no other
					// comparison.
					selectPropertyAttributeOperator.Value = "EQ";
					selectProperty.Attributes.Append(selectPropertyAttributeName);
					selectProperty.Attributes.Append(selectPropertyAttributeValue);
					selectProperty.Attributes.Append(selectPropertyAttributeOperator);
				}
			}

			Uri serverUri = new Uri(searchEntity.Configuration.BaseEntity.Domains.ESERepository.ServiceAddress);

			HttpWebRequest request;
			request = (HttpWebRequest)WebRequest.Create(serverUri);
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;)";
			request.Method = "POST";
			request.UseDefaultCredentials = true;
			request.ContentLength = new UTF8Encoding(false).GetByteCount(xmlSelectMessage.OuterXml.ToString());
			request.ContentType = "text/xml";
			StreamWriter writer = new StreamWriter(request.GetRequestStream());
			writer.Write(xmlSelectMessage.OuterXml.ToString());
			writer.Close();
			// The result is created before the try block so that a failed exchange still returns a
			// non-null entity.
			correspondingBaseEntity = new BaseEntity(searchEntity.Configuration);
			try
			{
				WebResponse response = request.GetResponse();
				StreamReader responseReader = new StreamReader(response.GetResponseStream());
				string receivedFromESERepository = responseReader.ReadToEnd();
				response.Close();

				XmlDocument eseDocument = GetESERepositoryResponseDocument(receivedFromESERepository);

				XmlNodeList eseErrors = eseDocument.DocumentElement.SelectNodes("Errors/Error");

				// Service errors are recorded first, and the reply body is read only when none
				// were reported.
				foreach (XmlNode nodError in eseErrors)
				{
					this.errors.Add(new Error(nodError.InnerText));
				}

				if (eseErrors.Count == 0)
				{
					XmlNode eseResponse = eseDocument.DocumentElement.SelectSingleNode("Response");

					if (eseResponse != null)
					{
						XmlNode eseResponseBaseEntity = eseResponse.SelectSingleNode("BaseEntity");
						if (eseResponseBaseEntity != null)
						{
							XmlNode nodRetrieve = eseResponseBaseEntity.SelectSingleNode("Retrieve");
							if (nodRetrieve.Attributes["executionResult"].Value.ToLower() == "true")
							{
								// The path is evaluated from the document root and matches the
								// nodes under the Retrieve node checked just above. SelectNodes
								// returns an empty list, not null, when nothing matches.
								XmlNodeList eseProperties = eseDocument.DocumentElement.SelectNodes("Response/BaseEntity/Retrieve/Properties/Property");

								if (eseProperties != null)
								{
									foreach (XmlNode nodProperty in eseProperties)
									{
										// Properties are matched by name. If the reply names a
										// property that the configuration does not have,
										// targetProperty is null, the next line throws, and the
										// catch records it; properties filled before that point
										// keep their values.
										BaseEntityProperty targetProperty = correspondingBaseEntity.Properties.Find(delegate(BaseEntityProperty p) { return p.Name == nodProperty.Attributes["name"].Value; });
										// The data type is lowercased first, as on the request side.
										if (targetProperty.Mapping.DataType.ToLower() == "datetime")
										{
											// A blank date value leaves the property unchanged.
											// DateTime.Parse uses the current culture, so the
											// service's date text must parse under it.
											if (nodProperty.Attributes["value"].Value.Trim().Length > 0)
											{
												targetProperty.Value = DateTime.Parse(nodProperty.Attributes["value"].Value);
											}
										}
										else
										{
											// Every non-date value is stored as the raw attribute
											// string, whatever the mapped data type is.
											targetProperty.Value = nodProperty.Attributes["value"].Value;
										}
										// The label text is replaced only when the reply supplies
										// termedLabelText and the mapping has a label control.
										if (nodProperty.Attributes["termedLabelText"] != null && targetProperty.Mapping.LabelControl != null)
										{
											targetProperty.Mapping.LabelControl.LabelText = nodProperty.Attributes["termedLabelText"].Value;
										}

										LabelControlConfiguration labelConfiguration = targetProperty.Mapping.LabelControl;

										if (labelConfiguration != null)
										{
											if (labelConfiguration.LookUp != null)
											{
												// For OleDB lookups, the key data type is copied
												// from the property mapping into the lookup
												// configuration, where SingleValueLookUpRetrieve
												// later passes it to AppendWhere. Any other lookup
												// domain expects a lookUpValue attribute in the
												// reply; if it is missing, the read throws and the
												// error is recorded.
												if (labelConfiguration.LookUp.Domain == "OleDB")
												{
													labelConfiguration.LookUp.Domains.OleDB.DataKeyDataType = targetProperty.Mapping.DataType;
												}
												else
												{
													targetProperty.LookUpValue = nodProperty.Attributes["lookUpValue"].Value;
												}
											}
										}

										InputControlConfiguration inputConfiguration = targetProperty.Mapping.InputControl;

										// The input control gets the same lookup handling as the
										// label control, so with non-OleDB lookups on both,
										// LookUpValue is assigned twice from the same attribute.
										if (inputConfiguration != null)
										{
											if (inputConfiguration.LookUp != null)
											{
												if (inputConfiguration.LookUp.Domain == "OleDB")
												{
													inputConfiguration.LookUp.Domains.OleDB.DataKeyDataType = targetProperty.Mapping.DataType;
												}
												else
												{
													targetProperty.LookUpValue = nodProperty.Attributes["lookUpValue"].Value;
												}
											}
										}
									}
								}
							}
							else
							{
								this.errors.Add(new Error("Execution failed for method Retrieve"));
							}
						}
						else
						{
							this.errors.Add(new Error("Response message does not contain a BaseEntity node"));
						}
					}
					else
					{
						this.errors.Add(new Error("No Response-node in eseDocument"));
					}
				}
			}
			catch (Exception eRetrieve)
			{
				this.errors.Add(new Error("SilverESERepositoryBusinessObject.Retrieve: " + eRetrieve.Message));
			}
			return correspondingBaseEntity;
		}

		/// <summary>
		/// An empty ESERepository OleDB connection string selects the HTTP path through
		/// OldRetrieve. Otherwise the entity's configuration is rewritten to point at an OleDB
		/// table, and the read is delegated to an OleDB business object.
		/// </summary>
		public IBaseEntity Retrieve(IBaseEntity searchEntity, IBusinessEntity businessEntity, BaseEntityProperties parameters, bool includeLookUpValues)
		{
			if (searchEntity.Configuration.BaseEntity.Domains.ESERepository.OleDBConnectionString.Length == 0)
			{
				return OldRetrieve(searchEntity, parameters);
			}

			// Each call replaces the entity's OleDB domain settings with a fresh object holding
			// the repository's table name and connection string, so earlier OleDB settings on this
			// shared configuration are overwritten.
			searchEntity.Configuration.BaseEntity.Domains.OleDB = new OleDBBaseEntityConfiguration();
			searchEntity.Configuration.BaseEntity.Domains.OleDB.DataTableName = searchEntity.Configuration.BaseEntity.Domains.ESERepository.DataTableName;
			searchEntity.Configuration.BaseEntity.Domains.OleDB.ConnectionString = searchEntity.Configuration.BaseEntity.Domains.ESERepository.OleDBConnectionString;

			// Each property mapping likewise gets a fresh OleDB mapping whose column name is
			// copied from its ESERepository mapping.
			foreach (BaseEntityPropertyMapping propertyMapping in searchEntity.Configuration.BaseEntity.PropertyMappings)
			{
				propertyMapping.Domains.OleDB = new Silver.Configuration.OleDB.BaseEntityPropertyMapping();
				propertyMapping.Domains.OleDB.DataColumnName = propertyMapping.Domains.ESERepository.DataColumnName;
			}

			SilverOleDBBusinessObject oleDBBusinessObject = new SilverOleDBBusinessObject();
			oleDBBusinessObject.Configuration = new BusinessObjectConfiguration();
			oleDBBusinessObject.Configuration.Domain = "OleDB";
			oleDBBusinessObject.Configuration.Domains = new BusinessObjectConfigurationDomains();
			oleDBBusinessObject.Configuration.Domains.OleDB = new BusinessObjectConfigurationDomainOleDB();
			// The connection string used by the delegate comes from this object's configuration,
			// not from the entity's, even though the entity's own OleDB domain was just set from
			// the entity's configuration.
			oleDBBusinessObject.Configuration.Domains.OleDB.ConnectionString = this.Configuration.Domains.ESERepository.OleDBConnectionString;

			oleDBBusinessObject.ConfigurationServiceAddress = this.Configuration.Domains.ESERepository.SilverConfigurationServerAddress;

			return oleDBBusinessObject.Retrieve(searchEntity, businessEntity, parameters, true);
		}

		/// <summary>
		/// Returns the display column of the single row whose key equals lookUp.FieldValue. It
		/// returns an empty string when the field value is empty, when the lookup domain is not
		/// OleDB, when zero or several rows match, or when the query throws.
		/// </summary>
		public string SingleValueLookUpRetrieve(BaseEntityPropertyLookUp lookUp)
		{
			string result = "";
			if (lookUp.FieldValueToString.Length == 0) return result;

			if (lookUp.Configuration.Domain == "OleDB")
			{
				// The query is built for SQL Server syntax, with every table and column name
				// wrapped in square brackets.
				SilverQueryBuilder sqlQuery = new SilverQueryBuilder("MSSQLSERVER");
				sqlQuery.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]");
				sqlQuery.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DisplayDataColumnName + "]");

				// When QueryExtensions is present, its Select, Where and OrderBy members are each
				// expected to have Appends lists, because they are enumerated without a null
				// check.
				if(lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
				{
					foreach(LookUpQueryExtensionsSelectAppend selectAppend in lookUp.Configuration.Domains.OleDB.QueryExtensions.Select.Appends)
					{
						sqlQuery.AppendSelect("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + selectAppend.FieldName + "]");
					}
				}

				sqlQuery.AppendFrom("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "]");

				// The key comparison is typed with DataKeyDataType, which OldRetrieve sets from
				// the property mapping for OleDB lookups.
				sqlQuery.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + lookUp.Configuration.Domains.OleDB.DataKeyColumnName + "]", lookUp.Configuration.Domains.OleDB.DataKeyDataType, lookUp.FieldValue, "EQ");

				if(lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
				{
					foreach (LookUpQueryExtensionsWhereAppend whereAppend in lookUp.Configuration.Domains.OleDB.QueryExtensions.Where.Appends)
					{
						// Extra conditions with a blank value are skipped, so an unset filter adds
						// nothing to the query.
						if(whereAppend.FieldValue.Trim().Length > 0)
							sqlQuery.AppendWhere("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + whereAppend.FieldName + "]", whereAppend.DataType, whereAppend.FieldValue, whereAppend.Operator);
					}
				}

				if(lookUp.Configuration.Domains.OleDB.QueryExtensions != null)
				{
					foreach(LookUpQueryExtensionsOrderByAppend orderByAppend in lookUp.Configuration.Domains.OleDB.QueryExtensions.OrderBy.Appends)
					{
						// Every configured ordering is ascending.
						sqlQuery.AppendOrderBy("[" + lookUp.Configuration.Domains.OleDB.DataTableName + "].[" + orderByAppend.FieldName + "]", "ASC");
					}
				}

				try
				{
					OleDbConnection sqlConnection = new OleDbConnection(lookUp.Configuration.Domains.OleDB.ConnectionString);
					OleDbCommand sqlSelect = new OleDbCommand(sqlQuery.SQL, sqlConnection);
					sqlConnection.Open();
					OleDbDataAdapter sqlQueryAdapter = new OleDbDataAdapter(sqlSelect);
					DataSet sqlResult = new DataSet();
					sqlQueryAdapter.Fill(sqlResult);
					sqlConnection.Close();

					// Only an exact single match produces a result; for example, two rows sharing
					// the key give an empty string, not the first row.
					if (sqlResult.Tables[0].Rows.Count == 1)
					{
						result = sqlResult.Tables[0].Rows[0][lookUp.Configuration.Domains.OleDB.DisplayDataColumnName].ToString();
					}
				}
				catch (Exception eLookUp)
				{
					// Unlike the other methods, no separator is placed between the prefix and the
					// exception message.
					this.errors.Add(new Error("SilverESERepositoryBusinessObject.SingleValueLookUpRetrieve" + eLookUp.Message));
				}
			}
			return result;
		}

		public IBaseEntity Retrieve(IBusinessEntity masterEntity)
		{
			// Uses the first base entity flagged as main. If none is flagged, Find returns null
			// and Retrieve throws NullReferenceException before any request is made. The business
			// entity and parameters are passed as null.
			return this.Retrieve(masterEntity.BaseEntities.Find(delegate(IBaseEntity p) { return p.BehaviourIsMain; }), null, null, true);
		}

		public bool Delete(IBaseEntity searchEntity)
		{
			return false;
		}

		public int Count(IBaseEntity searchEntity)
		{
			throw new NotImplementedException("Count is not yet implemented for SilverESERepositoryBusinessObject");
		}

		/// <summary>
		/// Follows the same message construction, posting and reply checks as Create, but uses an
		/// Update element and expects the reply's Update node to carry executionResult "true".
		/// </summary>
		public bool Update(IBaseEntity baseEntity, IBusinessEntity businessEntity, bool allowSignatureAlteration)
		{
			// This local hides the success field, so the field is not changed by Update.
			bool success = false;

			// Parsed before the try block, so a malformed address throws to the caller.
			Uri serverUri = new Uri(baseEntity.Configuration.BaseEntity.Domains.ESERepository.ServiceAddress);

			XmlDocument xmlUpdateMessage = NewRequestBaseEntityUpdateMessage();
			XmlNode crudEntity = xmlUpdateMessage.DocumentElement.SelectSingleNode("Request/BaseEntity");

			XmlNode crudNode = xmlUpdateMessage.CreateElement("Update");
			crudEntity.AppendChild(crudNode);

			XmlAttribute CrudNameAttribute = xmlUpdateMessage.CreateAttribute("name");
			XmlAttribute CrudDomainAttribute = xmlUpdateMessage.CreateAttribute("domain");
			XmlAttribute CrudVersionAttribute = xmlUpdateMessage.CreateAttribute("version");
			crudEntity.Attributes.Append(CrudNameAttribute);
			crudEntity.Attributes.Append(CrudDomainAttribute);
			crudEntity.Attributes.Append(CrudVersionAttribute);
            xmlUpdateMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverConfigurationServerAddress"].Value = this.configuration.Domains.ESERepository.SilverConfigurationServerAddress;
			xmlUpdateMessage.DocumentElement.SelectSingleNode("Request").Attributes["silverBusinessControllerConfigurationFileName"].Value = this.configuration.Domains.ESERepository.SilverBusinessControllerConfigurationFileName;
			crudEntity.Attributes["name"].Value = baseEntity.Configuration.BaseEntity.Name;
			crudEntity.Attributes["domain"].Value = baseEntity.Configuration.BaseEntity.Domain;
			crudEntity.Attributes["version"].Value = baseEntity.Configuration.BaseEntity.Version;

			XmlNode updateBusinessEntity = xmlUpdateMessage.CreateElement("BusinessEntity");
			crudEntity.AppendChild(updateBusinessEntity);
			XmlAttribute businessEntityAttributeName = xmlUpdateMessage.CreateAttribute("name");
			XmlAttribute businessEntityAttributeVersion = xmlUpdateMessage.CreateAttribute("version");
			businessEntityAttributeName.Value = businessEntity.Configuration.Name;
			businessEntityAttributeVersion.Value = businessEntity.Configuration.Version;
			updateBusinessEntity.Attributes.Append(businessEntityAttributeName);
			updateBusinessEntity.Attributes.Append(businessEntityAttributeVersion);

			XmlNode updateBusinessEntityProperties = xmlUpdateMessage.CreateElement("Properties");
			updateBusinessEntity.AppendChild(updateBusinessEntityProperties);

			// As in Create, every business property is sent under its fully qualified name,
			// including those whose value is empty.
			foreach (BusinessEntityProperty property in businessEntity.Properties)
			{
				XmlElement updateBusinessEntityProperty = xmlUpdateMessage.CreateElement("Property");
				updateBusinessEntityProperties.AppendChild(updateBusinessEntityProperty);
				
				XmlAttribute updateBusinessEntityPropertyAttributeFullyQualifiedName = xmlUpdateMessage.CreateAttribute("fullyQualifiedName");
				updateBusinessEntityPropertyAttributeFullyQualifiedName.Value = property.Mapping.FullyQualifiedPropertyName;
				updateBusinessEntityProperty.Attributes.Append(updateBusinessEntityPropertyAttributeFullyQualifiedName);
				
				XmlAttribute updateBusinessEntityPropertyAttributeValue = xmlUpdateMessage.CreateAttribute("value");
				updateBusinessEntityPropertyAttributeValue.Value = property.ValueToString;
				updateBusinessEntityProperty.Attributes.Append(updateBusinessEntityPropertyAttributeValue);
			}

			XmlNode updateBaseEntityProperties = xmlUpdateMessage.CreateElement("Properties");
			crudNode.AppendChild(updateBaseEntityProperties);

			foreach (BaseEntityProperty property in baseEntity.Properties)
			{
				// Null-valued base properties are omitted, so Update cannot send a property
				// explicitly as null through this message.
				if (property.Value != null)
				{
					XmlNode updateProperty = xmlUpdateMessage.CreateElement("Property");
					updateBaseEntityProperties.AppendChild(updateProperty);
					XmlAttribute updatePropertyAttributeName = xmlUpdateMessage.CreateAttribute("name");
					updatePropertyAttributeName.Value = property.Name;
					XmlAttribute updatePropertyAttributeValue = xmlUpdateMessage.CreateAttribute("value");
					if (property.Mapping.DataType.ToLower() == "datetime")
					{
						if (property.ValueToString.Trim().Length > 0)
						{
							// Uses the same culture-independent day-month-year format as Create,
							// so the service receives dates in a single layout.
							updatePropertyAttributeValue.Value = ((DateTime)property.Value).ToString("dd-MM-yyyy HH:mm:ss");
						}
					}
					else
					{
						updatePropertyAttributeValue.Value = property.ValueToString;
					}
					updateProperty.Attributes.Append(updatePropertyAttributeName);
					updateProperty.Attributes.Append(updatePropertyAttributeValue);
				}
			}

			HttpWebRequest request;
			request = (HttpWebRequest)WebRequest.Create(serverUri);
			request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 6.0; .NET CLR 3.5.30727;) chromeframe/6.0.472.41";
			request.Method = "POST";
			request.UseDefaultCredentials = true;
			request.ContentLength = new UTF8Encoding(false).GetByteCount(xmlUpdateMessage.OuterXml.ToString());
			request.ContentType = "text/xml";
			// As in Create, a failure while writing the body is thrown to the caller rather than
			// recorded.
			StreamWriter writer = new StreamWriter(request.GetRequestStream());
			writer.Write(xmlUpdateMessage.OuterXml.ToString());
			writer.Close();
			try
			{
				WebResponse response = request.GetResponse();
				StreamReader responseReader = new StreamReader(response.GetResponseStream());
				string receivedFromESERepository = responseReader.ReadToEnd();
				response.Close();

				XmlDocument eseDocument = GetESERepositoryResponseDocument(receivedFromESERepository);

				XmlNodeList eseErrors = eseDocument.DocumentElement.SelectNodes("Errors/Error");

				if (eseErrors.Count > 0)
				{
					foreach (XmlNode nodError in eseErrors)
					{
						this.errors.Add(new Error(nodError.InnerText));
					}
				}
				else
				{
					XmlNode eseResponse = eseDocument.DocumentElement.SelectSingleNode("Response");

					if (eseResponse != null)
					{
						XmlNode eseResponseBaseEntity = eseResponse.SelectSingleNode("BaseEntity");
						if (eseResponseBaseEntity != null)
						{
							XmlNode nodUpdate = eseResponseBaseEntity.SelectSingleNode("Update");
							// A missing Update node or executionResult attribute throws here and
							// is recorded by the catch with the Update prefix.
							if (nodUpdate.Attributes["executionResult"].Value.ToLower() == "true")
							{
								success = true;
							}
							else
							{
								success = false;
								this.errors.Add(new Error("Execution failed for method Update"));
							}
						}
						else
						{
							this.errors.Add(new Error("Response message does not contain a BaseEntity node"));
						}
					}
					else
					{
						this.errors.Add(new Error("No Response-node in eseDocument"));
					}
				}
			}
			catch (Exception eUpdate)
			{
				this.errors.Add(new Error("SilverESERepositoryBusinessObject.Update: " + eUpdate.Message));
			}
			return success;
		}

		public bool Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod)
		{
			return true;
		}

		#endregion

		#region properties

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

        public string ConfigurationServiceAddress
        {
            get
            {
                return configurationServiceAddress;
            }
            set
            {
                configurationServiceAddress = value;
            }
        }

		/// <summary>
		/// Returns the live collection, not a copy, so callers see later additions and can change
		/// its contents.
		/// </summary>
		public Errors Errors
		{
			get { return errors; }
		}

		/// <summary>
		/// Excluded from XML serialization, matching the NonSerialized field behind it.
		/// </summary>
		[XmlIgnore]
		public BusinessObjectConfiguration Configuration
		{
			get
			{
				return configuration;
			}
			set
			{
				configuration = value;
				// Assigning a null configuration throws here, and name is overwritten on every
				// assignment.
				name          = configuration.Name;
			}
		}

		public BusinessEntityProperties SecurityProperties
		{
			get { return securityProperties; }
			set { securityProperties = value; }
		}

		public IUserAccessTokenProvider UserAccessTokenProvider
		{
			get { return userAccessTokenProvider; }
			set { userAccessTokenProvider = value; }
		}

		#endregion

		/// <summary>
		/// The Create, Update and Retrieve builders produce identical skeletons; the caller appends
		/// the element that names the operation.
		/// </summary>
		private XmlDocument NewRequestBaseEntityCreateMessage()
		{
			XmlDocument requestDocument = NewRequestDocument();

			XmlNode requestBaseEntity = requestDocument.CreateElement("BaseEntity");
			requestDocument.DocumentElement.SelectSingleNode("Request").AppendChild(requestBaseEntity);

			XmlAttribute requestServer = requestDocument.CreateAttribute("silverConfigurationServerAddress");
			// The attribute is created empty so callers can later set it by name through the
			// Attributes indexer.
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestServer);

			XmlAttribute requestBusinessController = requestDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestBusinessController);

			return requestDocument;
		}

		private XmlDocument NewRequestBaseEntityUpdateMessage()
		{
			XmlDocument requestDocument = NewRequestDocument();

			XmlNode requestBaseEntity = requestDocument.CreateElement("BaseEntity");
			requestDocument.DocumentElement.SelectSingleNode("Request").AppendChild(requestBaseEntity);

			XmlAttribute requestServer = requestDocument.CreateAttribute("silverConfigurationServerAddress");
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestServer);

			XmlAttribute requestBusinessController = requestDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestBusinessController);

			return requestDocument;
		}

		private XmlDocument NewRequestBaseEntityRetrieveMessage()
		{
			XmlDocument requestDocument = NewRequestDocument();

			XmlNode requestBaseEntity = requestDocument.CreateElement("BaseEntity");
			requestDocument.DocumentElement.SelectSingleNode("Request").AppendChild(requestBaseEntity);

			XmlAttribute requestServer = requestDocument.CreateAttribute("silverConfigurationServerAddress");
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestServer);

			XmlAttribute requestBusinessController = requestDocument.CreateAttribute("silverBusinessControllerConfigurationFileName");
			requestDocument.DocumentElement.SelectSingleNode("Request").Attributes.Append(requestBusinessController);

			return requestDocument;
		}

		/// <summary>
		/// Produces the root SilverEntityServerMessage with one empty Request child. OuterXml keeps
		/// the UTF-8 declaration, which matches the encoding used to send the body.
		/// </summary>
		private XmlDocument NewRequestDocument()
		{
			XmlDocument messageDocument = new XmlDocument();

			string messageDocumentXmlString = "<?xml version='1.0' encoding='UTF-8' ?><SilverEntityServerMessage />";
			messageDocument.LoadXml(messageDocumentXmlString);
			messageDocument.DocumentElement.AppendChild(messageDocument.CreateElement("Request"));

			return messageDocument;
		}

		/// <summary>
		/// Everything from the first "&lt;script " onward is cut off before parsing. For example,
		/// "&lt;A/&gt;&lt;script x&gt;" becomes "&lt;A/&gt;". A reply without that text is parsed
		/// unchanged, and malformed XML throws XmlException to the caller.
		/// </summary>
		private XmlDocument GetESERepositoryResponseDocument(string receivedFromESERepository)
		{
			string debugXmlString = "<script ";
			int breakPos = receivedFromESERepository.IndexOf(debugXmlString);
			if (!(breakPos < 0))
			{
				// we need to remove the php-debug-code
				receivedFromESERepository = receivedFromESERepository.Remove(breakPos);
			}
			XmlDocument eseDocument = new XmlDocument();
			eseDocument.LoadXml(receivedFromESERepository);
			return eseDocument;
		}

		/// <summary>
		/// Appends each error from list in its order onto this object's collection, keeping
		/// duplicates; nothing is removed from list.
		/// </summary>
		protected void CopyToErrorCollection(Errors list)
		{
			foreach (Error error in list)
			{
				this.Errors.Add(error);
			}
		}
	}
}
