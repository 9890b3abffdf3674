/*
 * Holds the look-up configuration for one property's input or label control together with the
 * values resolved for it: a field value, a code value, a data value and a collection of master
 * properties. Each ToString property turns a null value into an empty string, so display code
 * never gets null. BaseEntityProperty creates one through the parameterless constructor and then
 * sets Configuration.
 */
using Silver.Configuration;
using Silver.Core;

namespace Silver.BusinessEntities
{
    public class BaseEntityPropertyLookUp
    {
        private LookUpConfiguration configuration;
        private object fieldValue = null;
        private object codeValue = null;
        private object dataValue = null;
        /// <summary>
        /// Starts as an empty collection so entries can be added without a null check; the setter
        /// can still replace it with any value, including null.
        /// </summary>
        private SilverNameValueCollection masterPropertyCollection = new SilverNameValueCollection();

        /// <summary>
        /// Leaves Configuration null until it is set through the property.
        /// </summary>
        public BaseEntityPropertyLookUp()
        {
        }
        public BaseEntityPropertyLookUp(LookUpConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public LookUpConfiguration Configuration
        {
            get
            {
                return this.configuration;
            }
            set
            {
                this.configuration = value;
            }
        }

        public object FieldValue
        {
            get
            {
                return this.fieldValue;
            }
            set
            {
                this.fieldValue = value;
            }
        }

        public object CodeValue
        {
            get
            {
                return this.codeValue;
            }
            set
            {
                this.codeValue = value;
            }
        }

        public object DataValue
        {
            get
            {
                return this.dataValue;
            }
            set
            {
                this.dataValue = value;
            }
        }

        public string FieldValueToString
        {
            // A FieldValue of 7 gives "7"; null gives "".
            get { if (this.fieldValue == null) return ""; else return this.fieldValue.ToString(); }
        }

        public string CodeValueToString
        {
            get { if (this.codeValue == null) return ""; else return this.codeValue.ToString(); }
        }
        public string DataValueToString
        {
            get { if (this.dataValue == null) return ""; else return this.dataValue.ToString(); }
        }

        public SilverNameValueCollection MasterPropertyCollection
        {
            get
            {
                return this.masterPropertyCollection;
            }
            set
            {
                this.masterPropertyCollection = value;
            }
        }
    }
}
