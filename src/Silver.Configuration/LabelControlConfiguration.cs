
/*
 * Holds a label control's lookup configuration, which stays null until set.
 */
namespace Silver.Configuration
{
    public class LabelControlConfiguration
    {
        public LookUpConfiguration LookUp { get; set; }
    }
}
