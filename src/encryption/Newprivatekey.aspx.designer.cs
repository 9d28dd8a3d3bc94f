namespace encryption
{
    public partial class Newprivatekey
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.TextBox txtprivatekey;
        protected global::System.Web.UI.WebControls.TextBox txtpublickey;
        protected global::System.Web.UI.WebControls.TextBox txtencrypted;
        protected global::System.Web.UI.WebControls.TextBox txtdecrypted;
        protected global::System.Web.UI.WebControls.Button btnPrvkey;
        protected global::System.Web.UI.WebControls.Button btnverify;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Button btnencrypt;
        protected global::System.Web.UI.WebControls.Button btndecrypt;
        protected global::System.Web.UI.WebControls.Button btndecrypt0;
    }
}
