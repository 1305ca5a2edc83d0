/*
 * Serves one page of a document as Flash. The page is converted through the imaging service only
 * when no cached file for it exists in the temp folder, and service errors are passed through as
 * text.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ProjectEnterprise
{
    public class _convert : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            PrizmSample config = loadConfig(Request);
            string source = config.getDocumentFileName(Request, Response);
            // A missing page parameter means page 1.
            int page = int.Parse(Request.QueryString["page"] ?? "1");
            // Cached pages are named by the source's content and the page number.
            string target = config.tempPath + PrizmSample.getFileHash(source) + "_" + page + ".swf";
            if (!File.Exists(target))
            {
                string answer = config.getServiceResponse("/convert2swf?source=" + HttpUtility.UrlEncode(source)
                    + "&target=" + HttpUtility.UrlEncode(target) + "&pages=" + page, Response);
                // getServiceResponse has already copied the service's status, so a failed
                // conversion returns the service's own text and code instead of a file.
                if (Response.StatusCode != 200)
                {
                    Response.Write(answer);
                    return;
                }
            }

            Response.ContentType = "application/x-shockwave-flash";
            Response.WriteFile(target);
        }

        public PrizmSample loadConfig(HttpRequest req)
        {
            return PrizmSample.loadConfig("prizmconfig.xml", req);
        }
    }
}
