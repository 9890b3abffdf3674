/*
 * Keeps the run-time state of configured business entity methods. A BusinessEntityRuntimeMethod
 * wraps a BusinessEntityMethod configuration with its name, pre-validation result, button state
 * flags, errors, parameters and a pre-validation holder. Setting Configuration copies the name and
 * pre-validation result from it. Each parameter pairs a new property value with its configured
 * method parameter. The remaining types are plain lists of these objects.
 */
using Silver.Configuration;
using Silver.Core;
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BusinessEntityRuntimeMethod
    {
        private BusinessEntityMethod configuration;
        private string name="";
        /// <summary>
        /// Copied from the configuration when Configuration is set, and can be overwritten
        /// afterwards through PreValidationResult.
        /// </summary>
        private bool preValidationResult = false;
        /// <summary>
        /// Created once and exposed without a setter, so errors build up over the object's life,
        /// including one for each null Configuration assignment.
        /// </summary>
        private Errors errors = new Errors();
        private BusinessEntityRuntimeMethodParameters parameters = new BusinessEntityRuntimeMethodParameters();
        private BusinessEntityRuntimePrevalidation preValidation = new BusinessEntityRuntimePrevalidation();
        public BusinessEntityRuntimeMethod()
        {
        }

        public string Name { get { return name; } set { name=value; } }
        public BusinessEntityMethod Configuration { get { return configuration; } 
            // Name and PreValidationResult are copied at assignment, so later changes to the
            // configuration object do not reach them. A null assignment keeps the earlier name and
            // result, stores null and adds an error.
            set
            {
                configuration = value;
                if (value!=null)
                {
                    name = value.Name;
                    preValidationResult = value.PreValidationResult;
                }
                else
                {
                    errors.Add(new Error("BusinessEntityMethod null reference"));
                }
            } }
        public bool PreValidationResult { get { return preValidationResult; } set { preValidationResult = value; } }
        public bool GuiButtonStateHide { get; set; }
        public bool GuiButtonStateDisabled { get; set; }


        public Errors Errors { get { return errors; } }
        public BusinessEntityRuntimeMethodParameters Parameters { get { return parameters; } set { parameters = value; } }
        public BusinessEntityRuntimePrevalidation PreValidation { get { return preValidation; } set { preValidation=value; } }  
    }

    public class BusinessEntityRuntimeMethodParameter
    {
        public string Name;
        private object newPropertyValue;
        public object NewPropertyValue
        {
            get { return newPropertyValue; }
            set { newPropertyValue = value; }
        }
        private Silver.Configuration.BusinessEntityMethodParameter configuration;
        public Silver.Configuration.BusinessEntityMethodParameter Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }
    }

    [Serializable()]
    public class BusinessEntityRuntimeMethodParameters: List<BusinessEntityRuntimeMethodParameter>
    {
    }

    [Serializable()]
    public class BusinessEntityRuntimeMethods : List<BusinessEntityRuntimeMethod>
    {
    }

    /// <summary>
    /// Groups a configured pre-validation with the run-time validations run for it and their
    /// errors. Every member starts as a new object and can be replaced.
    /// </summary>
    public class BusinessEntityRuntimePrevalidation
    {
        private Errors errors = new Errors();

        public Errors Errors
        {
            get { return errors; }
            set { errors = value; }
        }

        private BusinessEntityRuntimeValidations validations = new BusinessEntityRuntimeValidations();

        public BusinessEntityRuntimeValidations Validations
        {
            get { return validations; }
            set { validations = value; }
        }
        private BusinessEntityPreValidation configuration = new BusinessEntityPreValidation();

        public BusinessEntityPreValidation Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }
    }
}
