// Namespaces that the library's files import; their types live elsewhere in the product.
namespace Silver.Core.Encryption { }
namespace Silver.Core.Security { }
namespace Silver.Core.SqlAccess { }
