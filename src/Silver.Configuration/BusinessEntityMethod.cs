/*
 * Describes one entity method: its name, a parameter list and a pre-validation, both created up
 * front, plus a PreValidationResult flag that starts false.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityMethod
    {
        public string Name { get; set; } = "";
        public List<BusinessEntityMethodParameter> Parameters { get; set; } = new List<BusinessEntityMethodParameter>();
        public BusinessEntityMethodPreValidation PreValidation { get; set; } = new BusinessEntityMethodPreValidation();
        public bool PreValidationResult { get; set; }
    }
}
