namespace Service
{
    public partial class test
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
