namespace encryption
{
    public partial class index
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox prvkey1;
        protected global::System.Web.UI.WebControls.TextBox txt9;
        protected global::System.Web.UI.WebControls.TextBox txt10;
        protected global::System.Web.UI.WebControls.Button btnCertificate;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnprv;
    }
}
