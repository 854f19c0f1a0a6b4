/*
 * Code-behind for a master page that exposes its form and three content placeholders (head,
 * featured, main), with an empty load handler.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace LantaRex
{
    public partial class Site_Mobile : MasterPage
    {
        protected ContentPlaceHolder HeadContent;
        protected HtmlForm form1;
        protected ContentPlaceHolder FeaturedContent;
        protected ContentPlaceHolder MainContent;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
