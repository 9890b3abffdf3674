/*
 * Distinguishes function-table queries that return a list from those that return a single result.
 */
using System;
using System.Collections.Generic;

namespace Silver.BusinessEntities
{
  public enum FunctionTableQueryTypes
  {
    List,
    Single
  }
}
