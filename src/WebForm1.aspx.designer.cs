namespace ServicoDeAgendamento
{
    public partial class WebForm1
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox tbData;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfData;

        protected global::System.Web.UI.WebControls.TextBox tbHoraInicial;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;

        protected global::System.Web.UI.WebControls.TextBox tbHoraFinal;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;

        protected global::System.Web.UI.WebControls.Button btConfirmar;

        protected global::System.Web.UI.WebControls.GridView griAgendamentoServico;

        protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.WebControls.Label lbStatus;
    }
}
