/*
 * Describes one validation: a button state, an error message and a parameter list that starts
 * empty.
 */
using System.Collections.Generic;

namespace Silver.Configuration
{
    public class BusinessEntityValidation
    {
        public string ButtonState { get; set; } = "";
        public string ErrorMessage { get; set; } = "";
        public List<BusinessEntityValidationParameter> Parameters { get; set; } = new List<BusinessEntityValidationParameter>();
    }
}
