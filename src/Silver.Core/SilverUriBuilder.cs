using System;
using System.Collections.Specialized;

namespace Silver.Core
{
    public class SilverUriBuilder
    {
        public SilverUriBuilder(Uri uri)
        {
        }
        public Uri ToUri()
        {
            throw new NotImplementedException();
        }
        public NameValueCollection Parameters { get; set; }
    }
}
