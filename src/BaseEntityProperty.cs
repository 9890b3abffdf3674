/*
 * Represents one configured field of an entity: its current value, looked-up values, dirty and
 * promoted flags, and the mapping it was built from. Assigning Mapping copies the mapping's
 * property name into Name and creates input and label look-up objects from the mapping's controls.
 * GetSearchFieldModel picks the search operator from the mapping's data type.
 */
using System;
using Silver.Configuration;
using Silver.Models;
using Silver.Rules.Interfaces;

namespace Silver.BusinessEntities
{
    [Serializable()]
    public class BaseEntityProperty : IRuleBaseEntityProperty
    {
        /// <summary>
        /// Set from the mapping's property name whenever Mapping is assigned, so a Name set earlier
        /// is overwritten by a later Mapping assignment.
        /// </summary>
        string name;
        string validationErrorMessage;
        object value;
        object lookUpCodeValue;
        object lookUpValue;
        bool dirty = false;
        bool promoted = false;
        BaseEntityPropertyMapping mapping;
        BaseEntityPropertyLookUp labelLookUp;
        BaseEntityPropertyLookUp inputLookUp;

        /// <summary>
        /// Starts the validation message as an empty string so readers never get null from a new
        /// property.
        /// </summary>
        public BaseEntityProperty()
        {
            this.validationErrorMessage = "";
        }

        /// <summary>
        /// The mapping must be non-null, because the Mapping setter reads its property name at
        /// once.
        /// </summary>
        public BaseEntityProperty(BaseEntityPropertyMapping mapping) : this()
        {
            this.Mapping = mapping;
        }


        /// <summary>
        /// Needs Mapping to be set. DataType is compared exactly with "string": "string" gives a
        /// "Contains" model, while "int" or even "String" gives "EQ". Either way PropertyName is
        /// the current Name.
        /// </summary>
        public SearchFieldModel GetSearchFieldModel()
        {
            if (this.Mapping.DataType == "string")
            {
                return new SearchFieldModel("Contains") { PropertyName = this.Name };
            }
            else
            {
                return new SearchFieldModel("EQ") { PropertyName = this.Name };
            }
        }


        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }

        public object LookUpCodeValue
        {
            get
            {
                return this.lookUpCodeValue;
            }
            set
            {
                this.lookUpCodeValue = value;
            }
        }

        public object LookUpValue
        {
            get
            {
                return this.lookUpValue;
            }
            set
            {
                this.lookUpValue = value;
            }
        }

        /// <summary>
        /// A null value gives an empty string; a value of 42 gives "42".
        /// </summary>
        public string ValueToString
        {
            get
            {
                if (this.value != null)
                {
                    return this.value.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public bool Dirty
        {
            get { return this.dirty; }
            set { this.dirty = value; }
        }

        /// <summary>
        /// Read by BaseEntity.PromotedProperties, which caches its result on first read, so later
        /// changes here are not picked up there.
        /// </summary>
        public bool Promoted
        {
            get { return this.promoted; }
            set { this.promoted = value; }
        }

        public BaseEntityPropertyMapping Mapping
        {
            get
            {
                return this.mapping;
            }
            // Look-ups are created only for controls the mapping has; when a control is null the
            // existing look-up is kept, not cleared.
            set
            {
                this.mapping = value;
                this.name = mapping.BaseEntityPropertyName;
                if (this.mapping.InputControl != null)
                {
                    this.inputLookUp = new BaseEntityPropertyLookUp();
                    this.inputLookUp.Configuration = this.mapping.InputControl.LookUp;
                }
                if (this.mapping.LabelControl != null)
                {
                    this.labelLookUp = new BaseEntityPropertyLookUp();
                    this.labelLookUp.Configuration = this.mapping.LabelControl.LookUp;
                }
            }
        }

        public string ValidationErrorMessage
        {
            get
            {
                return validationErrorMessage;
            }
            set
            {
                this.validationErrorMessage = value;
            }
        }

        public BaseEntityPropertyLookUp InputLookUp
        {
            get
            {
                return this.inputLookUp;
            }
            set
            {
                this.inputLookUp = value;
            }
        }

        public BaseEntityPropertyLookUp LabelLookUp
        {
            get
            {
                return this.labelLookUp;
            }
            set
            {
                this.labelLookUp = value;
            }
        }

        /// <summary>
        /// Reads through Mapping, so it needs a mapping to have been assigned.
        /// </summary>
        public bool MappingPrimaryKey
        {
            get
            {
                return this.Mapping.PrimaryKey;
            }
        }
    }
}
