// Namespaces that the library's files import; their types live elsewhere in the product.
namespace Silver.BusinessEntities.Interfaces { }
namespace SilverCore.Extensions { }
