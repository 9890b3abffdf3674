/*
 * Wraps a data source, named by a type and a name, in an enumerable whose items are supplied on
 * demand. GetDataSource raises OnGetDataSource with the repeater in its arguments, so a handler
 * can set DataSource on it. GetEnumerator then wraps that source in an enumerator that counts how
 * far the enumeration has moved. DataSourceItem and DataSourcePosition read from the most recently
 * created enumerator, so GetEnumerator must be called before them, and starting a new enumeration
 * changes what they report.
 */
namespace Silver.BusinessEntities;

using System;

    public class SilverRepeaterEventArgs: EventArgs
      {
        public SilverRepeater SilverRepeater;
      }

    /// <summary>
    /// Forwards to the source's own enumerator and keeps a one-based position of the current item:
    /// 0 before the first MoveNext, 1 after it.
    /// </summary>
    public class SilverRepeaterEnumerator : System.Collections.IEnumerator
    {
        private System.Collections.IEnumerable dataSource = null;
        private System.Collections.IEnumerator enumerator = null;
        int dataSourcePosition = 0;

        public SilverRepeaterEnumerator(System.Collections.IEnumerable dataSource)
        {
            this.dataSource = dataSource;
            // The inner enumerator is taken at construction, so the data source must already be
            // set; a null source throws here.
            this.enumerator = dataSource.GetEnumerator();
        }

        public void Reset()
        {
            this.enumerator.Reset();
            this.dataSourcePosition = 0;
        }

        public bool MoveNext()
        {
            if (this.enumerator.MoveNext())
              {
              // The position only advances on a successful move, so after the last item it stays
              // at the item count.
              this.dataSourcePosition++;
              return true;
              }
              else
                return false;
        }

        object System.Collections.IEnumerator.Current
        {
            get { return Current; }
        }

        public object Current
        {
            get { return this.enumerator.Current; }
        }

        public int DataSourcePosition
        {
            get { return this.dataSourcePosition; }
        }
    }

    // Collection class that implements IEnumerable
    public class SilverRepeater : System.Collections.IEnumerable
        {
        public event SilverRepeaterEventHandler OnGetDataSource;

        private string dataSourceType = "";
        private string dataSourceName = "";

        private System.Collections.IEnumerable dataSource = null;
        private SilverRepeaterEnumerator enumerator = null;

        public SilverRepeater(string dataSourceTypeName)
          {
            // A value like "Type:Name" is split into type and name; without a colon the whole
            // value becomes the name and the type stays empty. For "a:b:c" only "a" and "b" are
            // kept.
            if (dataSourceTypeName.Contains(':'))
               {
                 string[] typeAndName = dataSourceTypeName.Split(':');
               this.dataSourceType = typeAndName[0];
               this.dataSourceName = typeAndName[1];
               }
            else
               {
               this.dataSourceType = "";
               this.dataSourceName = dataSourceTypeName;
               } 
          }

         public SilverRepeater(string dataSourceType, string dataSourceName)
          {
          this.dataSourceType = dataSourceType;
          this.dataSourceName = dataSourceName;
          }

         public void GetDataSource()
         {
            // Without a subscriber nothing happens and DataSource keeps whatever value it already
            // had.
            if (OnGetDataSource != null)
            {
                SilverRepeaterEventArgs args = new SilverRepeaterEventArgs();
                args.SilverRepeater = this;
                OnGetDataSource(this, args);
            }
         }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Public method returns enumerator
        public SilverRepeaterEnumerator GetEnumerator()
        {
            // Each call replaces the stored enumerator, so DataSourceItem and DataSourcePosition
            // follow the latest enumeration only.
            this.enumerator = new SilverRepeaterEnumerator(dataSource);
            return this.enumerator;
        }

        // Property returns data source type name
        public string DataSourceType
        {
            get
            {
                return this.dataSourceType;
            }
        }

        // Property returns data source name
        public string DataSourceName
        {
            get
            {
                return this.dataSourceName;
            }
        }

        // Property returns data source items
        public System.Collections.IEnumerable DataSource
        {
            get
            {
                return this.dataSource;
            }
            set
            {
                this.dataSource = value;
            }

        }

        public object DataSourceItem
        {
            get
            {
                return this.enumerator.Current;
            }
        }

        public int DataSourcePosition
        {
            get
            {
                return this.enumerator.DataSourcePosition;
            }
        }
            
    }
