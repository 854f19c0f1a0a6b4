/*
 * Code-behind for a page exposing its form field, with an empty load handler.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace LantaRex
{
    public partial class MyInlineCode : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
