/*
 * Keeps the run-time state of configured validations. Each BusinessEntityRuntimeValidation carries
 * a name, error message, button state, pre-validation result, parameters, errors and its
 * BusinessEntityValidation configuration. Each parameter holds a value, its own validation result,
 * errors and its BusinessEntityValidationParameter configuration. The two list types are plain
 * lists of these objects.
 */
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    public class BusinessEntityRuntimeValidation
    {
        private string name;
        private string errorMessage="";
        /// <summary>
        /// Unlike ErrorMessage, which starts empty, ButtonState starts as null, so readers must
        /// allow for null.
        /// </summary>
        private string buttonState=null;
        private bool preValidationResult;
        private BusinessEntityRuntimeValidationParameters parameters = new BusinessEntityRuntimeValidationParameters();
        private Silver.Core.Errors errors = new Core.Errors();

        public Core.Errors Errors
        {
            get { return errors; }
            set { errors=value; }
        }
        /// <summary>
        /// Starts as a new BusinessEntityValidation, so Configuration is non-null unless a caller
        /// assigns null. Nothing is copied from it, unlike
        /// BusinessEntityRuntimeMethod.Configuration.
        /// </summary>
        private Silver.Configuration.BusinessEntityValidation configuration = new Silver.Configuration.BusinessEntityValidation();

        /// <summary>
        /// Referentie naar de validatie definitie
        /// </summary>
        public string Name { get { return name; } set { name=value; } }
        public string ButtonState { get { return buttonState; } set { buttonState = value; } }
        public string ErrorMessage { get { return errorMessage; } set { errorMessage = value; } }
        public bool PreValidationResult { get { return preValidationResult; } set { preValidationResult=value; } }

        public BusinessEntityRuntimeValidationParameters Parameters { get { return parameters; } set { parameters=value; } }
        public Silver.Configuration.BusinessEntityValidation Configuration { 
            get { return configuration; } 
            set { configuration = value; } }
    }
    /// <summary>
    /// Holds one parameter's run-time value and result next to its configuration. Its errors are
    /// kept apart from the owning validation's errors.
    /// </summary>
    public class BusinessEntityRuntimeValidationParameter
    {
        public Core.Errors Errors
        {
            get { return errors; }
            set { errors = value; }
        }
        private object value;
        private bool validationResult;
        private Silver.Core.Errors errors= new Core.Errors();
        public object Value { get { return value; } set { this.value = value; } }
        public bool ValidationResult { get { return validationResult; } set { validationResult = value; } }
        private Silver.Configuration.BusinessEntityValidationParameter configuration = new Silver.Configuration.BusinessEntityValidationParameter();
        public Silver.Configuration.BusinessEntityValidationParameter Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }
    }

    public class BusinessEntityRuntimeValidationParameters : List<BusinessEntityRuntimeValidationParameter>
    {
    }

    public class BusinessEntityRuntimeValidations : List<BusinessEntityRuntimeValidation>
    {
    }
}
