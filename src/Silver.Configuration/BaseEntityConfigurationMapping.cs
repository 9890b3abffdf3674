
/*
 * Ties a base entity to a behaviour, an add-new mode and a CRUD position. The flags compare
 * Behaviour case-sensitively with "Main" and "Synched", so "main", "Synced" or the empty default
 * set neither.
 */
namespace Silver.Configuration
{
    public class BaseEntityConfigurationMapping
    {
        public AddNewModes AddNewMode { get; set; }
        public BaseEntityConfiguration BaseEntity { get; set; } = new BaseEntityConfiguration();
        public string Behaviour { get; set; } = "";
        public bool BehaviourIsMain
        {
            get { return Behaviour == "Main"; }
        }
        public bool BehaviourIsSynced
        {
            get { return Behaviour == "Synched"; }
        }
        public int CrudPosition { get; set; }
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
