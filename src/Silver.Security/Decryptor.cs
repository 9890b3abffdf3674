using System;

namespace Silver.Security
{
    public class Decryptor : IDecryptor
    {
        public Decryptor(string v)
        {
        }
        public object Decrypt(string valueToString)
        {
            throw new NotImplementedException();
        }
    }
}
