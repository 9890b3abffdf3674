using System;

namespace Silver.Core
{
    public static class Utils
    {
        public static object Cast(string stringValue, string dataType)
        {
            throw new NotImplementedException();
        }
        public static string XmlEncode(object basementCallEvaluateValue, string dataType)
        {
            throw new NotImplementedException();
        }
    }
}
