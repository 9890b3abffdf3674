
namespace Silver.Configuration
{
    public enum AddNewModes
    {
        IfNotFound,
        IfNotFoundOrSignatureChange
    }
}
