
/*
 * Holds an input control's lookup configuration, which stays null until set.
 */
namespace Silver.Configuration
{
    public class InputControlConfiguration
    {
        public LookUpConfiguration LookUp { get; set; }
    }
}
