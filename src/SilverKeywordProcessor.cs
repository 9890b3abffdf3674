/*
 * Resolves identifiers that start with "Basement:" into a value. The identifier is parsed into a
 * call construction. The domain of the entity's main base entity picks which configured domain
 * identifier to use. A performer built from the entity's settings, session security and the
 * solution name then produces the value, which is written back through the ref parameter.
 * Performer errors and exceptions go into the entity's error list instead of being thrown.
 */
using Silver.Basement;
using Silver.Core;
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    public class SilverKeywordProcessor
    {
        public void SetValue(string identifierContainer, ref object valueContainer, IBusinessEntity containerEntity, string solutionName)
        {
            // Identifiers without this prefix leave valueContainer unchanged and add no error.
            if (identifierContainer.StartsWith("Basement:"))
            {
                BasementCallConstruction basementcall = new BasementCallConstruction(identifierContainer);
                // An invalid construction is skipped quietly, with no value set and no error
                // recorded.
                if (basementcall.Valid)
                {
                    string domainIdentifier = "";
                    string domain = containerEntity.BaseEntities.Find(p => p.BehaviourIsMain).Domain;
                    // Lowering the name makes the match case-insensitive, so "OleDB" and "oledb"
                    // both select the OleDB identifier.
                    switch (domain.ToLower())
                    {
                        case "oledb":
                            domainIdentifier = containerEntity.BaseEntities.Find(p => p.Configuration.BehaviourIsMain).Configuration.BaseEntity.Domains.OleDB.OleDBIdentifier;
                            break;
                        case "escrepository":
                            domainIdentifier = containerEntity.BaseEntities.Find(p => p.Configuration.BehaviourIsMain).Configuration.BaseEntity.Domains.ESCRepository.Identifier;
                            break;
                        case "eserepository":
                            domainIdentifier = containerEntity.BaseEntities.Find(p => p.Configuration.BehaviourIsMain).Configuration.BaseEntity.Domains.ESERepository.Identifier;
                            break;
                        default:
                            containerEntity.Errors.Add(new Error("Non supported or implemented domain [" + domain + "]"));
                            break;
                    }

                    try
                    {
                        var basementCallPerformer = new BasementCallPerformer(containerEntity.SettingsDocument, containerEntity.SessionSecurityProperties, containerEntity, domain, domainIdentifier, solutionName);
                        valueContainer = basementCallPerformer.GetBasementCallValue(basementcall);
                        // Errors are copied after the call, so they sit alongside whatever value
                        // was returned.
                        foreach (var error in basementCallPerformer.Errors)
                            containerEntity.Errors.Add(error);
                    }
                    catch (Exception ex)
                    {
                        containerEntity.Errors.Add(new Error("Error performing basement call [" + ex.Message + "] MethodParameter"));
                    }
                }
            }
        }
    }
}
