// Namespaces that the library's files import; their types live elsewhere in the product.
namespace Silver.Security.Configuration { }
namespace Silver.Security.Configuration.Managers { }
