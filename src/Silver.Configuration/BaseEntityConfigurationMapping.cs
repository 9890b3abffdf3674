
namespace Silver.Configuration
{
    public class BaseEntityConfigurationMapping
    {
        public AddNewModes AddNewMode { get; set; }
        public BaseEntityConfiguration BaseEntity { get; set; } = new BaseEntityConfiguration();
        public string Behaviour { get; set; } = "";
        public bool BehaviourIsMain { get; set; }
        public bool BehaviourIsSynced { get; set; }
        public int CrudPosition { get; set; }
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
    }
}
