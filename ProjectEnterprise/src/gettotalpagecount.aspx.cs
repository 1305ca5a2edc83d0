/*
 * Asks the imaging service for the document's total page count using the totalpages flag and
 * writes back its plain-text answer and status; an unknown document answers 404 before any service
 * call.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ProjectEnterprise
{
    public class _gettotalpagecount : System.Web.UI.Page
    {
        public PrizmSample loadConfig(HttpRequest req)
        {
            return PrizmSample.loadConfig("prizmconfig.xml", req);
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            PrizmSample config = loadConfig(Request);
            string source = config.getDocumentFileName(Request, Response);
            Response.Write(config.getServiceResponse("/convert2swf?totalpages&source=" + HttpUtility.UrlEncode(source), Response));
        }
    }
}
