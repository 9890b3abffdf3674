/*
 * Holds a pre-validation's type string and its list of validations, which starts empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityMethodPreValidation
    {
        public string Type { get; set; } = "";
        public List<BusinessEntityValidation> Validations { get; set; } = new List<BusinessEntityValidation>();
    }
}
