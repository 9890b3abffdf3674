
namespace Silver.Security
{
    public interface IDecryptor
    {
        /// <summary>
        /// Returns object; Decryptor returns the input unchanged when it cannot decrypt it.
        /// </summary>
        object Decrypt(string valueToString);
    }
}
