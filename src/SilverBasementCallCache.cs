/*
 * Caches the results of basement calls, keyed by the exact query string, so each distinct call is
 * parsed and run only once per cache instance. On a hit, the stored item's Counter goes up and its
 * stored Value is returned, even when that value is null. On a miss, the text is parsed by
 * BasementCallConstruction. A valid call is run by a BasementCallPerformer, and its result and
 * errors are stored as a new item. An invalid call returns null, and its parse errors are kept on
 * the item that is added.
 */
using System.Xml;
using Silver.Basement;
using Silver.Cache;
using Silver.Configuration;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    public class SilverBasementCallCache : List<SilverBasementCallCacheItem>
    {
        /// <summary>
        /// This overload builds the performer from a business entity. The overload below builds it
        /// from a user access token provider and a data object cache controller instead.
        /// </summary>
        public object GetValue(string basementCall, XmlDocument settingsDoc, BusinessEntityProperties securityProperties, IBusinessEntity businessEntity,  string domain, string domainIdentifier, string solutionName)
        {
            object returnValue = null;
            SilverBasementCallCacheItem newCachedValue = new SilverBasementCallCacheItem();

            // List.Find returns the first item whose Query matches exactly, so the key is
            // case-sensitive.
            if (Find(p => p.Query == basementCall) != null)
            {
                // Counter counts every request for the query. The miss path starts it at 1 and
                // each hit adds one, so three identical calls leave it at 3.
                Find(p => p.Query == basementCall).Counter++;
                returnValue = Find(p => p.Query == basementCall).Value;
            }
            else
            {
                var basementCallConstruction = new BasementCallConstruction(basementCall);
                if (basementCallConstruction.Valid)
                {
                    var basementCallPerformer = new BasementCallPerformer(settingsDoc, securityProperties, businessEntity, domain, domainIdentifier, solutionName);
                    var basementcallResult = basementCallPerformer.GetBasementCallValue(basementCallConstruction);

                    // Counter is 0 on a fresh item, so this makes it 1 for the first request.
                    newCachedValue.Valid = true;
                    newCachedValue.Query = basementCall;	
                    newCachedValue.Value = basementcallResult;	
                    newCachedValue.Counter++;
                    // The performer's errors are copied onto the item so they can be read later
                    // from the cache.
                    foreach (Error error in basementCallPerformer.Errors)
                    {
                        newCachedValue.Errors.Add(error);
                    }

                    returnValue = basementcallResult;
                }
                else
                {
                    // When parsing fails without reporting errors, the item keeps its defaults:
                    // Valid false and an empty error list.
                    if (basementCallConstruction.Errors.Count > 0)
                    {
                        newCachedValue.Valid = false;
                        foreach (Error error in basementCallConstruction.Errors)
                        {
                            newCachedValue.Errors.Add(error);
                        }
                    }
                }
                // Every miss adds an item, including calls that failed to parse.
                this.Add(newCachedValue);
            }
            return returnValue;
        }

        /// <summary>
        /// Same lookup and storage rules as the overload above; only the performer's constructor
        /// arguments differ.
        /// </summary>
        public object GetValue(string basementCall, XmlDocument settingsDoc, BusinessEntityProperties securityProperties, IUserAccessTokenProvider userAccessTokenProvider, SilverDataObjectCacheController dataObjectCacheController, string domain, string domainIdentifier, string solutionName)
        {
            object returnValue = null;
            SilverBasementCallCacheItem newCachedValue = new SilverBasementCallCacheItem();

            if (Find(p => p.Query == basementCall) != null)
            {
                Find(p => p.Query == basementCall).Counter++;
                returnValue = Find(p => p.Query == basementCall).Value;
            }
            else
            {
                var basementCallConstruction = new BasementCallConstruction(basementCall);
                if (basementCallConstruction.Valid)
                {
                    var basementCallPerformer = new BasementCallPerformer(settingsDoc, securityProperties, userAccessTokenProvider, dataObjectCacheController, domain, domainIdentifier, solutionName);
                    var basementcallResult = basementCallPerformer.GetBasementCallValue(basementCallConstruction);

                    newCachedValue.Valid = true;
                    newCachedValue.Query = basementCall;	
                    newCachedValue.Value = basementcallResult;	
                    newCachedValue.Counter++;
                    foreach (Error error in basementCallPerformer.Errors)
                    {
                        newCachedValue.Errors.Add(error);
                    }

                    returnValue = basementcallResult;
                }
                else
                {
                    if (basementCallConstruction.Errors.Count > 0)
                    {
                        newCachedValue.Valid = false;
                        foreach (Error error in basementCallConstruction.Errors)
                        {
                            newCachedValue.Errors.Add(error);
                        }
                    }
                }
                this.Add(newCachedValue);
            }
            return returnValue;
        }
    }

    /// <summary>
    /// An entry in SilverBasementCallCache, holding the query text, its result, a validity flag, a
    /// request count and any errors.
    /// </summary>
    public class SilverBasementCallCacheItem 
    {
        private string name = "";
        public string Name 
        {
            get { return name; }
            set { name = value; }
        }
        
        private string query = "";  
        public string Query
        {
            get { return query; }
            set { query = value; }
        }

        private object _value = null; 
        public object Value 
        {
            get { return _value; }
            set { _value = value; }
        }
        
        private bool valid =  false; 
        public bool Valid 
        {
            get { return valid; }
            set { valid = value; }
        }

        private int counter = 0; 
        public int Counter 
        {
            get { return counter; }
            set { counter = value; }
        }

        /// <summary>
        /// Errors has only a getter, so callers add to this instance instead of replacing it.
        /// </summary>
        private Errors errors = new Errors();
        public Errors Errors
        {
            get { return errors; }
        }
    }
}
