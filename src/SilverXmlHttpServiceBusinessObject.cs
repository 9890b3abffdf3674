using System;
using System.IO;

using Silver.Basement;

using Silver.Core;
using Silver.Configuration;
using Silver.Security.Interfaces;

using System.Net;
using System.Text;
using System.Xml;
using System.Net.Mail;

namespace Silver.BusinessEntities
{ 
	/// <summary>
	/// BusinessObject for XML Http Service 
	/// </summary>
	/// <remarks>
	/// Silver architecture defines two different kinds of BusinessObjects:
	/// ==> BusinessObjects that can be associated with BusinessEntities;
	/// ==> BusinessObjects that are not associated with a BusinessEntity (state less handlers).
	/// This SilverXmlHttpServiceBusinessObject is an example of the second kind of BusinessObject. Its use is to direct
	/// the client to a service that is not defined through the Silver Framework. 
	/// </remarks>
	[Serializable]
	public class SilverXmlHttpServiceBusinessObject : ISilverBusinessObject
	{
		/// <summary>BusinessObject Name property </summary>
		private string											name;
		/// <summary>BusinessObject Configuration property</summary>
		private	BusinessObjectConfiguration	configuration;
		/// <summary>BusinessObject Errors collection</summary>
		private Errors										errors;
		/// <summary>BusinessObject SecurityProperties property</summary>
		private BusinessEntityProperties	securityProperties;
		/// <summary>BusinessObject UserAccessTokenProvider property</summary>
		private IUserAccessTokenProvider	userAccessTokenProvider;
		/// <summary>XMLDocument containing the response of the EOL HTTP/S service</summary>
		[field:NonSerialized]
		private	XmlDocument	xmlEOLResponseToCrudMethodRequest;
		
		/// <summary>SilverXmlHttpServiceBusinessObject's constructor</summary>
		public SilverXmlHttpServiceBusinessObject()
		{
			// Errors is created here so Delete and Update can add to it without null checks. It is
			// never cleared, so errors from earlier calls stay in the collection.
			errors = new Errors();
		}

		/// <summary>SilverXmlHttpServiceBusinessObject's constructor with given configuration</summary>
		public SilverXmlHttpServiceBusinessObject(BusinessObjectConfiguration boConfig): this()
		{
			this.Configuration = boConfig;
		}
		
		/// <summary>
		/// BusinessObject Configuration property
		/// </summary>
		/// <remarks>
		/// Setting the BusinessObject's Configuration property will cause Name property to be set as well
		/// </remarks>
		public BusinessObjectConfiguration	Configuration
		{
			get
			{
				return configuration;
			}
			set
			{
				configuration = value;
				// Name follows the configuration. A null value throws NullReferenceException after
				// configuration has already been set to null.
				name				= configuration.Name;
			}
		}

		/// <summary>
		/// Create method for BusinessObject ExactOnline
		/// </summary>
		/// <param name="baseEntity">BaseEntity that has to be inserted</param>
		/// <param name="businessEntity">BusinessEntity that holds the BaseEntity</param>
		/// <remarks>This is a specific function for XML Http Services.</remarks>
		/// <returns>
		/// On success, return <c>true</c>;
		/// on failure, return <c>false</c>.
		/// </returns>
		public bool		Create(IBaseEntity baseEntity, IBusinessEntity businessEntity)
		{
			// Create and Update build and post the same upload message, so there is no separate
			// insert path.
			return	Update(baseEntity, businessEntity, false);
		}
		
		/// <summary>
		/// Retrieve method for BusinessObject XmlService
		/// </summary>
		/// <param name="searchEntity">Search criteria</param>
		/// <param name="businessEntity">The BusinessEntity object to retrieve</param>
		/// <param name="parameters">Retrieval parameters object</param>
		/// <param name="includeLookUpValues">If true, this method also returns all collections of Lookup values needed</param>
		/// <remarks>This is a specific function for XML Http Services.</remarks>
		/// <returns>Returns an empty BaseEntity with the configuration of the search entity</returns>
		public IBaseEntity	Retrieve(IBaseEntity searchEntity, IBusinessEntity businessEntity, BaseEntityProperties parameters, bool includeLookUpValues)
		{
			// No service call is made. The result is a new, empty entity that shares only the
			// search entity's configuration.
			return new BaseEntity(searchEntity.Configuration);
		}

		/// <summary>
		/// Retrieve method with search value based on other BusinessEntity as parameter
		/// </summary>
		/// <param name="masterEntity">BusinessEntity with search criteria</param>
		/// <remarks>Not supported by this BusinessObject</remarks>
		public IBaseEntity	Retrieve(IBusinessEntity masterEntity)
		{
			throw new System.NotImplementedException ();
		}

		/// <summary>
		/// Delete method for BusinessObject ExactOnline
		/// </summary>
		/// <param name="searchEntity">BaseEntity containing search criteria</param>
		/// <remarks>
		/// Method <b>Delete</b> not available for ExactOnline-domain		
		/// </remarks>		
		/// <returns>
		/// Method always returns <c>false</c>
		/// </returns>
		public bool	Delete(IBaseEntity searchEntity)
		{
			// The error is recorded before returning, so callers reading Errors see why the call
			// returned false.
			errors.Add(
				new Error(
				"Delete is not supported by domain ExactOnline"));
			return	false;
		}

		/// <summary>
		/// Update method for BusinessObject ExactOnline
		/// </summary>
		/// <param name="baseEntity">BaseEntity that has to be updated</param>
		/// <param name="businessEntity">BusinessEntity that holds the BaseEntity</param>
		/// <returns>
		/// On success, return <c>true</c>;
		/// on failure, return <c>false</c>.
		/// </returns>
		public bool Update( IBaseEntity baseEntity, 
												IBusinessEntity businessEntity,
												bool allowSignatureAlteration)
		{
			bool boolOut = false;
			// TopicName is used both as the XPath that finds the topic node and as the code
			// attribute value. TopicItemName is the element created for this entity.
			string topicName					=	baseEntity.Configuration.BaseEntity.Domains.ExactOnline.TopicName;
			string topicItemName			=	baseEntity.Configuration.BaseEntity.Domains.ExactOnline.TopicItemName;
			XmlDocument xmlUpdateMessage						=	new XmlDocument();
			DataBinder	dataBinder				= new DataBinder();

      xmlUpdateMessage					= dataBinder.BusinessEntityPropertiesToExactOnlineUpdateMessage(baseEntity);
			// The DataBinder message must already contain the topic node. If it does not,
			// SelectSingleNode returns null and AppendChild below throws.
			var xmlTopic = xmlUpdateMessage.DocumentElement.SelectSingleNode(topicName);
			var xmlTopicItem = xmlUpdateMessage.CreateElement(topicItemName);
			// Only the first Topics/Topic element receives the code attribute.
			var xmlTopics = xmlUpdateMessage.DocumentElement.SelectSingleNode("Topics/Topic");
			var xmlTopicAttribute = xmlUpdateMessage.CreateAttribute("code");
			xmlTopicAttribute.Value = topicName;
			xmlTopics.Attributes.Append(xmlTopicAttribute);
			xmlTopic.AppendChild(xmlTopicItem);

			// Each property's segments are walked downward from the topic item. Existing nodes are
			// reused, so properties that share a path prefix share those elements.
			foreach (BaseEntityProperty baseEntityProperty in baseEntity.Properties)
			{
				XmlNode xmlNode;
				XmlNode xmlNodeParent	= xmlTopicItem;
				// The 1-based segment position. A value is written only when it equals the segment
				// count, that is, on the last segment.
				int counter = 0;

				foreach(string xPathPart in baseEntityProperty.Mapping.Domains.ExactOnline.XPathSegments)
				{
					counter++;

					// A segment takes one of three forms: a plain element such as "Name", an
					// element with an attribute predicate such as "Account[@code='42']", or a bare
					// attribute such as "[@code]".
					if	(!(xPathPart.Contains("[@")))
					{
						if (xmlNodeParent.SelectSingleNode(xPathPart) == null)
						{
							xmlNode = xmlUpdateMessage.CreateElement(xPathPart);
							xmlNodeParent.AppendChild(xmlNode);
							if (counter == baseEntityProperty.Mapping.Domains.ExactOnline.XPathSegments.Count)
							{
								// Booleans are sent as 1 or 0. Any text other than exactly "true",
								// including "True" or an empty value, becomes 0.
								if (baseEntityProperty.Mapping.DataType == "boolean")
								{
									if (baseEntityProperty.ValueToString == "true")
									{
										xmlNode.InnerText = "1";
									}
									else
									{
										xmlNode.InnerText = "0";								
									}
								}
								else
								{
									xmlNode.InnerText = baseEntityProperty.ValueToString;
								}
							}
							xmlNodeParent = xmlNode;
						}
						else
						{
							// When the element already exists, it is reused and no value is
							// written. A later property mapped to the same final element therefore
							// leaves the earlier value in place.
							xmlNodeParent = xmlNodeParent.SelectSingleNode(xPathPart);
						}
					}
					else
					{
						if	(!(xPathPart.StartsWith("[@")))
						{
							// The existence check uses only the element name before the predicate.
							// "Line[@type='A']" therefore reuses an existing "Line" element
							// whatever its type attribute is.
							if (xmlNodeParent.SelectSingleNode(xPathPart.Substring(0, xPathPart.IndexOf("[@"))) == null)
							{
								xmlNode = xmlUpdateMessage.CreateElement(xPathPart.Substring(0, xPathPart.IndexOf("[@")));
								if (counter == baseEntityProperty.Mapping.Domains.ExactOnline.XPathSegments.Count)
								{
									if (!(baseEntityProperty.Mapping.Domains.ExactOnline.IsAttribute))
									{
										if (baseEntityProperty.Mapping.DataType == "boolean")
										{
											if (baseEntityProperty.ValueToString == "true")
											{
												xmlNode.InnerText = "1";
											}
											else
											{
												xmlNode.InnerText = "0";								
											}
										}
										else
										{
											xmlNode.InnerText = baseEntityProperty.ValueToString;
										}
									}
								}
								// Example: "Account[@code='42']" gives the attribute text
								// "code='42'".
								string attributeName = xPathPart.Replace(xPathPart.Substring(0, xPathPart.IndexOf("[@")),"")
									.Replace("[@","").Replace("]","");
								XmlAttribute xmlAttribute;
								if (attributeName.Contains("='"))
								{
									// Continuing the example, "code='42'" splits into the name
									// "code" and the value "42". Every single quote is stripped,
									// including any inside the value.
									string attributeNameBeforeValue = attributeName.Substring(0, attributeName.IndexOf("='"));
									string attributeValue = attributeName.Replace(attributeNameBeforeValue, "").Replace("='", "").Replace("'", "");
									xmlAttribute = xmlUpdateMessage.CreateAttribute(attributeNameBeforeValue);
									xmlAttribute.Value = attributeValue;
								}
								else
								{
									// A predicate without a literal value takes the property value
									// only on the last segment, and only when the mapping is
									// marked as an attribute.
									xmlAttribute = xmlUpdateMessage.CreateAttribute(attributeName);
									if (counter == baseEntityProperty.Mapping.Domains.ExactOnline.XPathSegments.Count)
									{
										if (baseEntityProperty.Mapping.Domains.ExactOnline.IsAttribute)
										{
											if (baseEntityProperty.Mapping.DataType == "boolean")
											{
												if (baseEntityProperty.ValueToString == "true")
												{
													xmlAttribute.Value = "1";
												}
												else
												{
													xmlAttribute.Value = "0";								
												}
											}
											else
											{
												xmlAttribute.Value = baseEntityProperty.ValueToString;
											}
										}
									}
								}
								xmlNode.Attributes.Append(xmlAttribute);
								xmlNodeParent.AppendChild(xmlNode);
								xmlNodeParent = xmlNode;
							}
							else
							{
								xmlNodeParent = xmlNodeParent.SelectSingleNode(xPathPart.Substring(0, xPathPart.IndexOf("[@")));
							}
						}
						else
						{
							// A bare attribute segment such as "[@code]" adds the attribute "code"
							// to the current parent. Its value is set whenever IsAttribute is
							// true, whatever the segment position.
							XmlAttribute xmlAttribute = xmlUpdateMessage.CreateAttribute(xPathPart.Replace("[@","").Replace("]",""));
							if (baseEntityProperty.Mapping.Domains.ExactOnline.IsAttribute)
							{
								if (baseEntityProperty.Mapping.DataType == "boolean")
								{
									if (baseEntityProperty.ValueToString == "true")
									{
										xmlAttribute.Value = "1";
									}
									else
									{
										xmlAttribute.Value = "0";								
									}
								}
								else
								{
									xmlAttribute.Value = baseEntityProperty.ValueToString;
								}
							}
							xmlNodeParent.Attributes.Append(xmlAttribute);
						}
					}
				}
			}

			Uri conctactUri = new Uri(@"https://start.exactonline.nl/docs/XMLDivisions.aspx");
			if (conctactUri.Scheme == Uri.UriSchemeHttps)
			{
				HttpWebRequest request;
				HttpWebResponse response;

				// Sign-in is posted first. Its response is read to the end and closed, but its
				// content does not affect the result.
				string postData =	"_UserName_=exampleuser&_PassWord_=<PASSWORD>"; 

				request = (HttpWebRequest)WebRequest.Create(conctactUri);
				request.Method = "POST";
				request.ContentLength = postData.Length;
				request.ContentType = "application/x-www-form-urlencoded";
				request.AllowWriteStreamBuffering = true;
				request.KeepAlive = true;

				StreamWriter requestWriter = new StreamWriter(request.GetRequestStream());
				requestWriter.Write(postData);
				requestWriter.Close();

				// These calls are outside the try block. Network or HTTP errors during sign-in
				// propagate to the caller instead of being added to Errors.
				response = (HttpWebResponse)request.GetResponse();
				StreamReader responseReader = new StreamReader(response.GetResponseStream());
				string responseData = responseReader.ReadToEnd();	
				responseReader.Close();
				response.Close();

				// Only failures during the upload and while reading its response are caught. Their
				// message is added to Errors and the method returns false.
				try
				{
					conctactUri = new Uri(@"https://start.exactonline.nl/docs/XMLUpload.aspx?Topic=" + topicName + "&UserName=exampleuser&Password=<PASSWORD>");	
			
					request = (HttpWebRequest)WebRequest.Create(conctactUri);
					request.Method = "POST";
					request.ContentLength = Encoding.UTF8.GetByteCount(xmlUpdateMessage.OuterXml);
					request.ContentType = "application/x-www-form-urlencoded";
					request.AllowWriteStreamBuffering = true;

					requestWriter = new StreamWriter(request.GetRequestStream());
					requestWriter.Write(xmlUpdateMessage.OuterXml);
					requestWriter.Close();

					HttpWebResponse uploadResponse = (HttpWebResponse)request.GetResponse();
					responseReader = new StreamReader(uploadResponse.GetResponseStream());
					string uploadResponseData = responseReader.ReadToEnd();	
					responseReader.Close();
					xmlEOLResponseToCrudMethodRequest				= new XmlDocument();
					// The parsed response is kept for EOLResponseToCrudMethodRequest. The field is
					// NonSerialized, so it is lost when this object is serialized.
					xmlEOLResponseToCrudMethodRequest.LoadXml(uploadResponseData);
					XmlNode xmlMessageNode = xmlEOLResponseToCrudMethodRequest.DocumentElement.SelectSingleNode("Messages");
					if (xmlMessageNode != null)
					{
						if (xmlMessageNode.SelectSingleNode("Message") != null)
						{
							if (xmlMessageNode.SelectSingleNode("Message").Attributes["type"] != null)
							{
								// Success requires the first Message to have type "2". Any other
								// type adds that message's Description to Errors. A missing
								// Messages element, Message element or type attribute leaves the
								// result false with no error added.
								if (xmlMessageNode.SelectSingleNode("Message").Attributes["type"].Value == "2")
								{
									boolOut = true;
								}
								else
								{
									// If Description is missing, the resulting
									// NullReferenceException is caught below and its message is
									// recorded.
									errors.Add(	new Error(xmlMessageNode.SelectSingleNode("Message/Description").InnerText));
								}
							}
						}
					}

					// uploadResponse is closed only on the non-exception path.
					uploadResponse.Close();

				}
 
				catch (Exception e)
				{ 
					errors.Add(	new Error(e.Message));
				}

			}

			return boolOut;
		}

    public int Count(IBaseEntity searchEntity) {
      throw new NotImplementedException("Count is not yet implemented for SilverXmlHttpServiceBusinessObject");
    }
        
		public	bool	Validate(IBaseEntity baseEntity, BaseEntityProperties validationProperties, string crudMethod)
		{
			// No validation is performed; every entity is accepted for every CRUD method.
			return	true;
		}

		/// <summary>
		/// Validate method that validates values in one property against a method <b>Create</b>, <b>Update</b> or <b>Delete</b>
		/// </summary>
		/// <param name="baseEntity">BaseEntity object</param>
		/// <param name="propertyName">string containing the property name</param>
		/// <param name="crudMethod">CRUD method</param>
		/// <returns>Always returns <c>true</c></returns>
		public	bool	Validate(IBaseEntity baseEntity, string	propertyName, string crudMethod)
		{
			return	true;
		} // end Validate
		
		/// <summary>Name property of businessObject</summary>
		public	string	Name
		{
			get
			{
				return	name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary> XML that contains the response from the EOL service </summary>
		public	XmlDocument	EOLResponseToCrudMethodRequest
		{
			get
			{
				return	xmlEOLResponseToCrudMethodRequest;
			}
		}


		/// <summary>Errors collection of SilverXmlHttpServiceBusinessObject</summary>
		public	Errors	Errors
		{
			get
			{
				return	errors;
			}
		}

		/// <summary>ConfigurationServiceAddress property <font color="red">[Not implemented yet]</font></summary>
		public	string	ConfigurationServiceAddress
		{
			get
			{
				// Always returns an empty string, and assignments are ignored.
				return	"";
			}
			set
			{
			}
		}

		/// <summary>SecurityProperties property</summary>
		public	BusinessEntityProperties	SecurityProperties
		{
			get
			{
				return	securityProperties;
			}
			set
			{
				securityProperties = value;
			}
		}

		/// <summary>UserAccessTokenProvider property</summary>
		public	IUserAccessTokenProvider	UserAccessTokenProvider
		{
			get
			{
				return	userAccessTokenProvider;
			}
			set
			{
				userAccessTokenProvider = value;
			}
		}

	}
}
