/*
 * Describes one security exception: the entity property, CRUD method and operator it names, an
 * exception group, a list of values that starts empty, and an in-lookup configuration that starts
 * null.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntitySecurityException
    {
        public string BusinessEntityProperty { get; set; } = "";
        public string CrudMethod { get; set; } = "";
        public string ExceptionGroup { get; set; } = "";
        public List<BusinessEntitySecurityExceptionValue> ExceptionValues { get; set; } = new List<BusinessEntitySecurityExceptionValue>();
        public LookUpConfiguration InLookUpConfiguration { get; set; }
        public string Name { get; set; } = "";
        public string Operator { get; set; } = "";
    }
}
