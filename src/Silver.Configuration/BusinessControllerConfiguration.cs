
/*
 * Holds a business controller's UI name, which starts as an empty string.
 */
namespace Silver.Configuration
{
    public class BusinessControllerConfiguration
    {
        public string UiName { get; set; } = "";
    }
}
