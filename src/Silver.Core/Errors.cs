using System;
using System.Collections.Generic;

namespace Silver.Core
{
    public class Errors : List<Error>
    {
        public string ToHtmlString()
        {
            throw new NotImplementedException();
        }
    }
}
