/*
 * Asks the imaging service for a quick page count of the requested document and writes back its
 * plain-text answer and status; a missing document stops at 404 first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ProjectEnterprise
{
    public class _getfastpagecount : System.Web.UI.Page
    {
        public PrizmSample loadConfig(HttpRequest req)
        {
            return PrizmSample.loadConfig("prizmconfig.xml", req);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            PrizmSample config = loadConfig(Request);
            string source = config.getDocumentFileName(Request, Response);
            Response.Write(config.getServiceResponse("/convert2swf?fastpgcnt&source=" + HttpUtility.UrlEncode(source), Response));
        }
    }
}
