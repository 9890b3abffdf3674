
/*
 * Three add-new modes; an unset AddNewMode holds None, the zero value.
 */
namespace Silver.Configuration
{
    public enum AddNewModes
    {
        None,
        IfNotFound,
        IfNotFoundOrSignatureChange
    }
}
