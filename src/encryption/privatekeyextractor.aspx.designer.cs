namespace encryption
{
    public partial class privatekeyextractor
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
