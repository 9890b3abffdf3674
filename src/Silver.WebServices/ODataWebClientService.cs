using System;
using System.Collections.Generic;
using Silver.Core;
using Silver.Security;
using Silver.Security.Interfaces;

namespace Silver.WebServices
{
    public class ODataWebClientService : IDisposable
    {
        public ODataWebClientService(SilverUserAccessToken userAccessToken, IWebClientExceptionHandler webClientExceptionHandler)
        {
        }
        public void Create(Uri uri, string json)
        {
            throw new NotImplementedException();
        }
        public void Delete(Uri uri)
        {
            throw new NotImplementedException();
        }
        public void Dispose()
        {
            throw new NotImplementedException();
        }
        public int ReadCount(Uri uri)
        {
            throw new NotImplementedException();
        }
        public List<Dictionary<string, object>> ReadJson(Uri uri)
        {
            throw new NotImplementedException();
        }
        public List<Dictionary<string, object>> ReadJson(Uri uri, int maxListSize)
        {
            throw new NotImplementedException();
        }
        public void Update(Uri uri, string json)
        {
            throw new NotImplementedException();
        }
        public string ContentType { get; set; } = "";
        public List<Error> Errors { get; set; } = new List<Error>();
    }
}
