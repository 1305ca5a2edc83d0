/*
 * A page whose code only loads the sample configuration from prizmconfig.xml in the application
 * folder.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Security.Cryptography;

namespace ProjectEnterprise
{
    public class _Default : System.Web.UI.Page
    {
        public PrizmSample loadConfig(HttpRequest req)
        {
            return PrizmSample.loadConfig("prizmconfig.xml", req);
        }
    }
}
