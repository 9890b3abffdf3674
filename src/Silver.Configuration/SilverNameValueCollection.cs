using System;

namespace Silver.Configuration
{
    public class SilverNameValueCollection
    {
        public object Get(string masterPropertyName)
        {
            throw new NotImplementedException();
        }
        public int Count { get; set; }
    }
}
