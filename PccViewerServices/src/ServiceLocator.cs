/*
 * Builds one ResultCache, PccProxyServer and ApplicationConfig per locator and gives each the
 * locator itself, so they can reach one another; the static constructor creates the shared
 * Singleton instance once.
 */
using System.Runtime.Caching;
using System.Security.Cryptography;

namespace PccViewerServices
{
    public class ServiceLocator
    {
        static ServiceLocator()
        {
            Singleton = new ServiceLocator();
        }

        public ServiceLocator()
        {
            ResultCache = new ResultCache(this);
            // PccProxyServer only stores this reference here and reads ApplicationConfig later, at
            // request time.
            PccProxyServer = new PccProxyServer(this);
            ApplicationConfig = new ApplicationConfig();
        }

        public static ServiceLocator Singleton { get; private set; }
        public ResultCache ResultCache { get; private set; }
        public PccProxyServer PccProxyServer { get; private set; }
        public ApplicationConfig ApplicationConfig { get; private set; }
    }
}
