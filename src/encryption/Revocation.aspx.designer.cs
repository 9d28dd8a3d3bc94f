namespace encryption
{
    public partial class Revocation
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txt10;
        protected global::System.Web.UI.WebControls.TextBox txt9;
        protected global::System.Web.UI.WebControls.TextBox txt11;
        protected global::System.Web.UI.WebControls.Label lbl1;
        protected global::System.Web.UI.WebControls.Button btnCertificate;
    }
}
