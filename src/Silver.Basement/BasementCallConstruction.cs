using System.Collections.Generic;
using Silver.Core;

namespace Silver.Basement
{
    public class BasementCallConstruction
    {
        public BasementCallConstruction(string value)
        {
        }
        public string AssemblyName { get; set; } = "";
        public string ClassName { get; set; } = "";
        public List<Error> Errors { get; set; } = new List<Error>();
        public string MethodName { get; set; } = "";
        public List<BasementCallConstructionParameter> Parameters { get; set; } = new List<BasementCallConstructionParameter>();
        public object[] TypedParameters { get; set; }
        public bool Valid { get; set; }
    }
}
