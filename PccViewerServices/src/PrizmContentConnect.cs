/*
 * Passes a client viewer license request to the proxy server after checking its text inputs with
 * regular expressions, and returns the reply text unchanged.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;

namespace PccViewerServices
{
    public class PrizmContentConnect
    {
        private ServiceLocator serviceLocator;
        public PrizmContentConnect(ServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        public string GetLicense(string version, string initializationVector, int product)
        {
            // Both strings go into the query string unencoded, so the patterns restrict version to
            // digits, a dot and digits, such as "10.2", and the vector to four hyphen-separated
            // hex groups; anything else throws ArgumentException before any request is made.
            if (!licenseVersionChecker.Match(version).Success)
            {                
                throw new System.ArgumentException("Value does not match required format", "version");
            }

            if (!licenseInitializationVectorChecker.Match(initializationVector).Success)
            {
                throw new System.ArgumentException("Value does not match required format", "initializationVector");
            }

            string returnValue = string.Empty;

            string requestParameters
                = "/License/ClientViewer"
                + "?v=" + version + "&iv=" + initializationVector + "&p=" + product.ToString();

            returnValue = serviceLocator.PccProxyServer.IssueRequest(requestParameters);

            return returnValue;
        }

        private static Regex licenseVersionChecker = new Regex("^[0-9]+\\.[0-9]+$");
        private static Regex licenseInitializationVectorChecker = new Regex("^[0-9a-fA-F]+-[0-9a-fA-F]+-[0-9a-fA-F]+-[0-9a-fA-F]+$");
    }
}
