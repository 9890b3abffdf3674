using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
  /// <summary>
  /// Implement this interface for classes that persist the SilverBasementCallCache.
  /// </summary>
  public interface IPersistentBasementCallCache
  {
    /// <summary>
    /// Returns the all SilverBasementCallCacheItems from the IPersistentBasementCallCache implementation
    /// </summary>
    List<SilverBasementCallCacheItem> GetBasementCallCacheItems();
    /// <summary>
    /// Returns the specified SilverBasementCallCacheItem from the IPersistentBasementCallCache implementation
    /// </summary>
    SilverBasementCallCacheItem GetBasementCallCacheItem(String basementCallName);
  }
}
