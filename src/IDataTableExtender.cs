using System.Data;

namespace Silver.BusinessEntities
{
  /// <summary>
  /// This interface is implemented by controllers that produce a data controls like binding controllers.
  /// Its purpose it to extend a business entity datatable by adding additional columns.
  /// A use case for this is where a binding controller provides functionality that is configured
  /// in the PropertyMappings tag in a business entity configuration. THis way the business entity datatable
  /// can be extended to contain columns that need to data bound in the level-0 user interface.
  /// </summary>
  public interface IDataTableExtender
  {
    /// <summary>
    /// Allows the controller to add columns to the DataColumnCollection. The columns are consumed by the implementing class in ExtendDataRow
    /// </summary>
    void AddColumns(DataColumnCollection columns);

    /// <summary>
    /// Adds additional columns to a businessentity for use by the binding controllers.
    /// </summary>
    void ExtendDataRow(DataRow dataRow, SilverBusinessEntity silverBusinessEntity);
  }
}
