using System;
using System.Collections.Generic;
using System.Xml;
using Silver.Rules.Interfaces;

namespace Silver.Rules
{
    public class SilverBusinessRulesUtils
    {
        public static XmlDocument GetRulesXML(List<IRuleBusinessEntityProperty> ruleBusinessEntityProperties)
        {
            throw new NotImplementedException();
        }
    }
}
