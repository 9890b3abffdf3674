/*
 * Holds the data of one matrix list as plain read/write properties with no logic: a name, its
 * configuration, a matrix entity and that entity's configuration, the rows, an X list, a Y list
 * and a column count. The rows and both lists start as empty collections, so they are non-null
 * until a setter assigns null. The configuration constructor sets only the configuration and
 * leaves every other field at its initial value.
 */
using Silver.Configuration.Interfaces;

namespace Silver.BusinessEntities
{
    [System.Serializable]
    public class SilverBusinessEntityMatrixList
    {
        private string name;
        /// <summary>
        /// Fully qualified because this class has the same simple name,
        /// SilverBusinessEntityMatrixList; inside this class the unqualified name would mean the
        /// class itself.
        /// </summary>
        private Silver.Configuration.SilverBusinessEntityMatrixList configuration;
        private Silver.Configuration.BusinessEntityConfiguration matrixEntityConfiguration;
        private IBusinessEntity matrixEntity;
        private BusinessEntityList rows = new BusinessEntityList();
        private SilverBusinessEntityList xList = new SilverBusinessEntityList();
        private SilverBusinessEntityList yList = new SilverBusinessEntityList();
        /// <summary>
        /// Holds only what is set through ColumnCount; nothing here derives it from the rows or the
        /// lists.
        /// </summary>
        private int columnCount = 0;

        public SilverBusinessEntityMatrixList()
        {
        }

        public SilverBusinessEntityMatrixList(Silver.Configuration.SilverBusinessEntityMatrixList config)
        {
            this.configuration = config;
        }

        public void ReadLinkedLists(SilverBusinessEntityLists linkedLists, Silver.Configuration.SilverBusinessEntityMatrixList matrixList)
        {
        }

        public BusinessEntityList Matrix
        {
            get { return this.rows; }
            set { this.rows = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public int ColumnCount
        {
            get { return this.columnCount; }
            set { this.columnCount = value; }
        }

        public Silver.Configuration.SilverBusinessEntityMatrixList Configuration
        {
            get { return this.configuration; }
            set { this.configuration = value; }
        }

        public SilverBusinessEntityList XList
        {
            get { return this.xList; }
            set { this.xList = value; }
        }

        public SilverBusinessEntityList YList
        {
            get { return this.yList; }
            set { this.yList = value; }
        }

        public IBusinessEntity MatrixEntity
        {
            get { return this.matrixEntity; }
            set { this.matrixEntity = value; }
        }

        public Silver.Configuration.BusinessEntityConfiguration MatrixEntityConfiguration
        {
            get { return this.matrixEntityConfiguration; }
            set { this.matrixEntityConfiguration = value; }
        }


    }
}
