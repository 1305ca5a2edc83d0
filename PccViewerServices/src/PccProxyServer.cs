/*
 * Sends requests to the configured imaging service and hands back its reply as text. IssueRequest
 * joins the service's base address with a caller-supplied path, sends it and reads the whole body
 * as UTF-8. IssueAsyncRequest runs the same call on a started Task and returns at once. Page uses
 * the synchronous form both for attribute text and for conversion calls whose output is written to
 * cache files.
 */
using System.Text;
using System.IO;
using System.Net;
using System.Web;

namespace PccViewerServices
{
    public class PccProxyServer
    {
        private ServiceLocator serviceLocator;
        
        public string IssueRequest(string uriString)
        {
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;

            string htmlResponseReturnedFromTheImagingService = null;

            // The path is appended unchanged, so callers such as Page pass strings that begin with
            // "/" and carry already URL-encoded query values.
            string completeUriString = serviceLocator.ApplicationConfig.ImagingService + uriString;

            webRequest = (HttpWebRequest)WebRequest.Create(completeUriString);
            // GetResponse throws a WebException for error statuses, so failures reach the caller;
            // Page's MakeIntermediatePageAvailable catches them, while GetAttributes does not.
            webResponse = (HttpWebResponse)webRequest.GetResponse();

            using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream(), System.Text.Encoding.UTF8))
            {
                htmlResponseReturnedFromTheImagingService = streamReader.ReadToEnd();
            }

            webResponse.Close();

            return htmlResponseReturnedFromTheImagingService;
        }

        public PccProxyServer(ServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
        }

        internal void IssueAsyncRequest(string uriString)
        {
            System.Threading.Tasks.Task task = new System.Threading.Tasks.Task(() => { IssueRequest(uriString); });
            task.Start();
            
            // We don't have to call task.Wait() to make sure the request actually
            // got executed. That way we can return right away.
        }
    }
}
