using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ProjectEnterprise
{
    public class _convert : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Resolves the relative config name against the application's physical root; throws if the
        /// file is absent or malformed.
        /// </summary>
        public PrizmSample loadConfig(HttpRequest req)
        {
            return PrizmSample.loadConfig("prizmconfig.xml", req);
        }
    }
}
