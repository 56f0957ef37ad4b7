using System.Collections.Specialized;
using System.Configuration;
using System.Web.Services.Protocols;

namespace AudioText
{
    /// <summary>
    /// Base of the web-service proxies: each takes its Url from the program's config, the
    /// appSettings entry under the proxy's full class name.
    /// </summary>
    public class ServiceProxy : SoapHttpClientProtocol
    {
        // Read before the first proxy is built: under Mono, building one puts the web
        // configuration in place of the program's, and appSettings then reads empty.
        private static readonly NameValueCollection Settings;

        static ServiceProxy()
        {
            Settings = new NameValueCollection(ConfigurationManager.AppSettings);
        }

        public ServiceProxy()
        {
            Url = Settings[GetType().FullName];
        }
    }
}
