/*
 * Code-behind for the site master page; its load handler is empty, so the shared layout comes from
 * markup alone.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace encryption
{
    public partial class SiteMaster : MasterPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
           

        }

    }
}
