using System;

namespace Silver.Security
{
    public class Encryptor : IEncryptor
    {
        public Encryptor(string v)
        {
        }
        public object Encrypt(string valueToString)
        {
            throw new NotImplementedException();
        }
    }
}
