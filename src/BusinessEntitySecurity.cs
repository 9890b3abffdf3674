/*
 * Decides whether the current session may perform a CRUD operation on a business entity, using the
 * entity's configured security settings and the session's security properties. The base class
 * checks the user's type and maps the operation to Block, Allow or PreCheck. The derived class
 * first looks at privileged actions, then uses the base result, and on PreCheck runs the
 * configured prechecks by priority to reach Allowed, Blocked or Filtered. A filter precheck
 * records filter and exception groups, which SecurityFilters and SecurityExceptions then read, so
 * those properties reflect the most recent Evaluate call.
 */
using System.Collections.Generic;
using System.Linq;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;

namespace Silver.BusinessEntities
{
	public class BusinessEntitySecurityBase
	{
		protected Silver.Configuration.BusinessEntityConfiguration configuration = null;
		/// <summary>
		/// Session security properties; when null, AllowUser treats the session as unrestricted.
		/// </summary>
		protected BusinessEntityProperties securityProperties = null;
		/// <summary>
		/// Names the operation being checked. It must match one of the cases in SecurityAction, or
		/// that property yields Block.
		/// </summary>
		protected string crudMethod = "Retrieve";
		/// <summary>
		/// Evaluate appends problems here and does not throw, so callers must inspect Errors to
		/// tell a null configuration apart from an ordinary Block.
		/// </summary>
		protected Silver.Core.Errors errors = new Silver.Core.Errors();

		public BusinessEntitySecurityBase(Silver.Configuration.BusinessEntityConfiguration businessEntityConfiguration, BusinessEntityProperties sessionSecurityProperties)
		{
			configuration = businessEntityConfiguration;
			securityProperties = sessionSecurityProperties;
			crudMethod = "Retrieve";
		}
		
		public BusinessEntitySecurityBase(Silver.Configuration.BusinessEntityConfiguration businessEntityConfiguration, BusinessEntityProperties sessionSecurityProperties, string crudMethod)
		{
			configuration = businessEntityConfiguration;
			securityProperties = sessionSecurityProperties;
			this.crudMethod = crudMethod;
		}
		
		/// <summary>
		/// Requires a "UserHID" or "ProfileHID" entry in the session properties. With a UserHID, a
		/// user whose "SilverUserID" equals the fixed identifier below is always allowed. Otherwise
		/// the AccessControllerType decides: "I" and "E" defer to the configuration, "C" is
		/// allowed, and anything else is refused.
		/// </summary>
		public bool AllowUser
		{
			get
			{
				if (securityProperties == null)
					return true;
				else if (securityProperties.Find(p => p.Mapping.PropertyName == "UserHID") != null)
				{
					if (securityProperties.Find(p => p.Mapping.PropertyName == "SilverUserID").ValueToString.ToUpper() ==
						"4EB13E6C-C412-4B0C-8860-CB155A82B85A")
						return true;
					else
						switch (securityProperties.Find(p => p.Mapping.PropertyName == "AccessControllerType").ValueToString)
						{
							case "I":
								return configuration.Security.AllowInternalUser;
							case "E":
								return configuration.Security.AllowExternalUser;
							case "C":
								return true;
							default:
								return false;
						}
				}
				else if (securityProperties.Find(p => p.Mapping.PropertyName == "ProfileHID") != null)
				   {
					   return true;
				   }
				   else
					   return false;
			}
		}
		
		/// <summary>
		/// Two steps: the operation name picks the configured string, and that string becomes the
		/// enum. An unknown operation or an unrecognised setting, such as "allow" in lower case,
		/// both end as Block.
		/// </summary>
		public SecurityAction SecurityAction
		{
			get
			{
				string securityValue;
				switch (crudMethod)
				{
					case "Create": securityValue = configuration.Security.Create; break;
					case "Retrieve": securityValue = configuration.Security.Retrieve; break;
					case "Update": securityValue = configuration.Security.Update; break;
					case "Delete": securityValue = configuration.Security.Delete; break;
					case "CreateReply": securityValue = configuration.Security.CreateReply; break;
					case "RetrieveReply": securityValue = configuration.Security.RetrieveReply; break;
					case "UpdateReply": securityValue = configuration.Security.UpdateReply; break;
					case "DeleteReply": securityValue = configuration.Security.DeleteReply; break;
					default: securityValue = "Block"; break;
				}

				switch(securityValue)
				{
					case "Block": return SecurityAction.Block;
					case "Allow": return SecurityAction.Allow;
					case "PreCheck": return SecurityAction.PreCheck;
					default: return SecurityAction.Block;
				}
			}
		}
		
		public SecurityAction Evaluate()
		{
			return Evaluate(configuration);
		}
		/// <summary>
		/// Replaces the stored configuration before any check, so a later AllowUser, SecurityAction
		/// or derived Evaluate uses the one passed here. Block is the starting result, so a null
		/// configuration or a refused user returns Block.
		/// </summary>
		public SecurityAction Evaluate(Silver.Configuration.BusinessEntityConfiguration configuration)
		{
			SecurityAction returnValue = SecurityAction.Block;
			
			if (configuration == null)
				errors.Add(new Error("BusinessEntitySecurityBase.Evaluate(): Configuration has null value"));
			else
			{
				this.configuration = configuration;
				if (AllowUser)
				{
					returnValue = SecurityAction;
					if (returnValue == SecurityAction.PreCheck)
					{
						// PreCheck with no precheck defined for this operation is turned into
						// Block. The second test covers the first, because an empty list also has
						// no match for the operation.
						if (configuration.Security.PreChecks.Count() == 0)
						{
							returnValue = SecurityAction.Block;
						}
						if (configuration.Security.PreChecks.Where(p => p.CrudMethod == crudMethod).Count() == 0)
						{
							returnValue = SecurityAction.Block;
						}
					}
				}
			}
			return returnValue;
		}
		
		public Silver.Configuration.BusinessEntityConfiguration Configuration
		{
			get
			{
				return configuration;
			}
		}

		public BusinessEntityProperties SecurityProperties
		{
			get { return securityProperties; }
		}

		public string CrudMethod
		{
			get { return crudMethod; }
		}

		public Silver.Core.Errors Errors
		{
			get { return errors; }
			set { errors = value; }
		}
	}

	public class BusinessEntitySecurity : BusinessEntitySecurityBase
	{
		private IBusinessEntity businessEntity = null;
		
		private ValueEvaluatorContext context = null;
		private List<string> filterGroups = new List<string>();
		private List<string> exceptionGroups = new List<string>();
		private PrivilegedActions privilegedActions = new PrivilegedActions();

		/// <summary>
		/// Built from an evaluator context, with the operation defaulting to "Create". The
		/// entity-based constructors below default to "Retrieve" through the base.
		/// </summary>
		public BusinessEntitySecurity(Silver.Configuration.BusinessEntityConfiguration configuration,
			ValueEvaluatorContext context)
			: base(configuration, context.SecurityProperties, "Create")
		{
			this.context = context;
		}
		public BusinessEntitySecurity(Silver.Configuration.BusinessEntityConfiguration configuration,
			ValueEvaluatorContext context, string crudMethod)
			: base(configuration, context.SecurityProperties, crudMethod)
		{
			this.context = context;
		}

		public BusinessEntitySecurity(IBusinessEntity businessEntity)
			: base(businessEntity.Configuration, businessEntity.SessionSecurityProperties)
		{
			this.businessEntity = businessEntity;
		}
		public BusinessEntitySecurity(IBusinessEntity businessEntity, string crudMethod)
			: base(businessEntity.Configuration, businessEntity.SessionSecurityProperties, crudMethod)
		{
			this.businessEntity = businessEntity;
		}
		
		/// <summary>
		/// Hides the base Evaluate with a richer result. A matching privileged action decides
		/// first; otherwise the base decision applies, and only PreCheck runs the prechecks. Filter
		/// and exception groups are cleared at the start so they never carry over from an earlier
		/// call.
		/// </summary>
		public new PreCheckResults Evaluate()
		{
			ValueEvaluatorContext evaluatorContext = context;
			bool block = false;
			bool allow = false;
			bool filter = false;
			
			filterGroups = new List<string>();
			exceptionGroups = new List<string>();

			PreCheckResults preCheckResults;


			switch (EvaluatePrivilegedActions())
			{
				case SecurityAction.Allow:
					preCheckResults = PreCheckResults.Allowed;
					break;
				case SecurityAction.Block:
					preCheckResults = PreCheckResults.Blocked;
					break;
				default:
					switch (base.Evaluate())
					{
						case SecurityAction.Allow:
							preCheckResults = PreCheckResults.Allowed;
							break;
						case SecurityAction.Block:
							preCheckResults = PreCheckResults.Blocked;
							break;
						default:
							// Prechecks need an evaluator context. One is built from the entity
							// when none was supplied, and with neither the result is Blocked.
							if (evaluatorContext == null)
							{
								if (businessEntity != null)
									evaluatorContext = new ValueEvaluatorContext(businessEntity);
								else
								{
									preCheckResults = PreCheckResults.Blocked;
									break;
								}
							}
							// Distinct ascending priorities for this operation. For example,
							// prechecks with priorities 2, 1, 2 give the order 1, 2.
							var priorities = configuration.Security.PreChecks.Where(p => p.CrudMethod == crudMethod).Select(p => p.Priority).OrderBy(p => p).Distinct();

							foreach (int priority in priorities)
							{
								foreach (BusinessEntitySecurityPreCheck preCheck
									in configuration.Security.PreChecks.FindAll(
										delegate(BusinessEntitySecurityPreCheck p)
										{ return p.CrudMethod == crudMethod && p.Priority == priority; }))
								{
									
									// Tries FunctionBasementCall first and falls back to Function
									// only when that call reports failure. The precheck counts
									// only if evaluation made no errors and produced true.
									ValueEvaluator valueEvaluator = new ValueEvaluator(evaluatorContext);
									if (valueEvaluator.EvaluateBasementCall(preCheck.FunctionBasementCall, preCheck.Domain, preCheck.Identifier) ||
									    valueEvaluator.EvaluateBasementCall(preCheck.Function, preCheck.Domain, preCheck.Identifier))
									{
									    if (valueEvaluator.Errors.Count == 0)
									    {
									        if (valueEvaluator.Value != null && (bool)valueEvaluator.Value)
									        {
									            // Action names are compared in lower case exactly;
									            // any other spelling matches none of the three
									            // branches and is ignored.
									            if (preCheck.Action == "block")
									            {
									                block = true;
									                if (businessEntity != null) {
									                    businessEntity.SecurityMessages.Add(new Error(preCheck.Blockmessage));
									                }
									            }
									            if (preCheck.Action == "allow")
									            {
									                allow = true;
									            }
									            if (preCheck.Action == "filter")
									            {
									                filter = true;
									                foreach (string s in preCheck.FilterGroupList)
									                {
									                    if (!filterGroups.Contains(s))
									                        filterGroups.Add(s);
									                }
									                foreach (string s in preCheck.ExceptionGroupList)
									                {
									                    if (!exceptionGroups.Contains(s))
									                        exceptionGroups.Add(s);
									                }
									            }
									        }
									    }
									}
								}
								// Every precheck at one priority runs before the loop stops, so
								// one level can set several flags. With a filter hit at priority
								// 1, priority 2 never runs and the result is Filtered.
								if (block || allow || filter)
									break;
							}
							// Block outranks allow, which outranks filter. If no precheck fires at
							// any priority, the result is Blocked.
							if (block)
								preCheckResults = PreCheckResults.Blocked;
							else if (allow)
								preCheckResults = PreCheckResults.Allowed;
							else if (filter)
								preCheckResults = PreCheckResults.Filtered;
							else
								preCheckResults = PreCheckResults.Blocked;
							break;
					}
					break;
			};

			return preCheckResults;
		}
		
		/// <summary>
		/// Before or without a filter precheck, only the ungrouped filters for this operation
		/// apply. With groups, every group must exist for this operation. Otherwise the result is
		/// an empty list: for groups {"A"} with no "A" filter defined, nothing is returned.
		/// </summary>
		public List<BusinessEntitySecurityFilter> SecurityFilters
		{
			get {
				if (filterGroups.Count == 0)
					return configuration.Security.Filters.FindAll(
						delegate(BusinessEntitySecurityFilter p) { return p.CrudMethod == crudMethod && p.FilterGroup == ""; });
				else if (ValidateFilterGroups(filterGroups))
					return configuration.Security.Filters.FindAll(
						delegate(BusinessEntitySecurityFilter p) { return p.CrudMethod == crudMethod  
							&& (p.FilterGroup == "" || filterGroups.Contains(p.FilterGroup)); });
				else
					return new List<BusinessEntitySecurityFilter>();
			}
		}
		
		/// <summary>
		/// Follows the same group rules as SecurityFilters, but over exceptions and the exception
		/// groups gathered by Evaluate.
		/// </summary>
		public List<BusinessEntitySecurityException> SecurityExceptions
		{
			get {
				if (exceptionGroups.Count == 0)
					return configuration.Security.Exceptions.FindAll(
						delegate(BusinessEntitySecurityException p) { return p.CrudMethod == crudMethod && p.ExceptionGroup == ""; });
				else if (ValidateExceptionGroups(exceptionGroups))
					return configuration.Security.Exceptions.FindAll(
						delegate(BusinessEntitySecurityException p) { return p.CrudMethod == crudMethod  
							&& (p.ExceptionGroup == "" || exceptionGroups.Contains(p.ExceptionGroup)); });
				else
					return new List<BusinessEntitySecurityException>();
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

		/// <summary>
		/// Looks only at actions prefixed "BusinessEntitySecurity:" whose Name equals this entity's
		/// configuration name. Each match is treated as a PrivilegedActionSecurity. A match that
		/// passes the solution test but fails the key check returns Block at once.
		/// </summary>
		private SecurityAction EvaluatePrivilegedActions()
		{
			bool boolContinue = false;

			if (privilegedActions != null && privilegedActions.Count > 0)
			{
				foreach (PrivilegedActionBase p in privilegedActions.Where(p =>p.Action.StartsWith("BusinessEntitySecurity:")
					&& p.Name == configuration.Name ))
				{
					PrivilegedActionSecurity privilegedActionSecurity = (PrivilegedActionSecurity)p;

					// When both solutions count as central, the client must be one of the two
					// named facades; otherwise the solution names must be equal.
					if (IsCentralSolution(privilegedActionSecurity.SolutionName) && IsCentralSolution(configuration.SolutionName))
					{
						boolContinue = (privilegedActionSecurity.Client == "AccessControllerFacade"
							|| privilegedActionSecurity.Client == "SilverCentralControllerFacade");
					}
					else
					{
						boolContinue = (privilegedActionSecurity.SolutionName == configuration.SolutionName);
					}

					if (boolContinue)
					{
						string action = p.Action.Replace("BusinessEntitySecurity:", "");

						string hash = "";
						if (p.ClientKey.Length > 0)
						{
							// The hash is built from two characters taken at position 5 of the key
							// and two taken seven from its end, prefixed to the name, action and
							// solution. Those same pairs are then re-inserted into the hash, so a
							// valid key reproduces itself.
							string s =  p.ClientKey.Substring(5, 2) + p.ClientKey.Substring(p.ClientKey.Length - 7, 2);
							hash = SecurityUtils.HashCode(s + p.Name + "|" + action + "|" + privilegedActionSecurity.SolutionName);

							hash = hash.Insert(5, s.Substring(0, 2));
							hash = hash.Insert(hash.Length - 5, s.Substring(2, 2));
						}

						if (p.ClientKey.Length > 0 && p.ClientKey == hash)
						{
							// Accepts either the bare action or one suffixed with this operation,
							// such as "AllowUpdate". A verified action naming another operation is
							// skipped, and the loop moves on.
							if (action == "Allow" || action == "Allow" + crudMethod)
								return SecurityAction.Allow;
							else if (action == "Block" || action == "Block" + crudMethod)
								return SecurityAction.Block;
						}
						else
							return SecurityAction.Block;
					}
				}
			}
			// PreCheck here means no privileged action decided, and Evaluate falls through to the
			// base checks.
			return SecurityAction.PreCheck;
		}
		
		/// <summary>
		/// True only if every requested group has at least one filter for this operation. An empty
		/// list returns true.
		/// </summary>
		private bool ValidateFilterGroups(List<string> filterGroups)
		{
			foreach (string filterGroup in filterGroups)
			{
				if (!configuration.Security.Filters.Exists(
					delegate(BusinessEntitySecurityFilter p) {return p.CrudMethod == crudMethod && p.FilterGroup == filterGroup; }))
					return false;
			}
			return true;
		}
		
		private bool ValidateExceptionGroups(List<string> exceptionGroups)
		{
			return true;
		}

		/// <summary>
		/// An empty solution name counts as central, alongside the two names listed.
		/// </summary>
		private bool IsCentralSolution(string solutionName)
		{
			return solutionName == "SilverCentral"
				|| solutionName == "EssenceCore"
				|| solutionName == "";
		}
	}

	/// <summary>
	/// Has no members beyond its empty constructor.
	/// </summary>
	public class BusinessEntityUtils
	{
		public BusinessEntityUtils()
		{
		}
	}
}
