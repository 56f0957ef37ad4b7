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
        // configuration in place of the program's, and appSettings then reads empty. The default
        // web proxy of the program's system.net section is read here too, for the same reason.
        private static readonly NameValueCollection Settings;

        static ServiceProxy()
        {
            Settings = new NameValueCollection(ConfigurationManager.AppSettings);
            System.Net.WebRequest.DefaultWebProxy.GetType();
        }

        public ServiceProxy()
        {
            Url = Settings[GetType().FullName];
        }
    }
}
