// Stand-in for the Raygun crash-reporting client (Mindscape.Raygun4Net), an outside service: it sends nothing.
using System;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private readonly string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        /// <summary>Would report the exception to the service; the stand-in sends nothing.</summary>
        public void Send(Exception exception)
        {
        }
    }
}
