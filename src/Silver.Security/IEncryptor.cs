
namespace Silver.Security
{
    public interface IEncryptor
    {
        /// <summary>
        /// Returns object; Encryptor returns a Base64 string, or empty text for empty input.
        /// </summary>
        object Encrypt(string valueToString);
    }
}
