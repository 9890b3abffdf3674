
namespace Silver.WebServices
{
    public class SilverWebServiceClient
    {
    }
}
