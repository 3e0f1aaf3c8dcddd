<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebForm1.aspx.cs" Inherits="ServicoDeAgendamento.WebForm1" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Agendamento de Serviço</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <p>Data (dd/mm/aaaa):
            <asp:TextBox ID="tbData" runat="server" />
            <asp:RequiredFieldValidator ID="rfData" runat="server" ControlToValidate="tbData" ErrorMessage="Requerido" /></p>
        <p>Hora inicial:
            <asp:TextBox ID="tbHoraInicial" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="tbHoraInicial" ErrorMessage="Requerido" /></p>
        <p>Hora final:
            <asp:TextBox ID="tbHoraFinal" runat="server" />
            <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="tbHoraFinal" ErrorMessage="Requerido" /></p>
        <asp:Button ID="btConfirmar" runat="server" Text="Confirmar" OnClick="btConfirmar_Click" />
        <asp:GridView ID="griAgendamentoServico" runat="server" DataSourceID="SqlDataSource1" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:teste %>"
            SelectCommand="SELECT DATA, HORA_INICIAL, HORA_FINAL FROM AGENDAMENTO_SERVICO" />
        <asp:Label ID="lbStatus" runat="server" />
    </form>
</body>
</html>
