<%@ Page Language="C#" AutoEventWireup="false" Inherits="BrariRen.Web.Localization.Example.Default" %>
<%@ Register TagPrefix="loc" Namespace="BrariRen.Web.Localization" Assembly="BrariRen.Web.Localization" %>
<!DOCTYPE html>
<html>
<head>
	<title>BrariRen.Web.Localization example</title>
</head>
<body>
	<form id="Form1" method="post" runat="server">
		<loc:CulturePicker id="CulturePicker1" runat="server" AutoPostBack="true">
			<loc:CultureListItem>Invariant (markup)</loc:CultureListItem>
			<loc:CultureListItem Culture="fr-FR">French (markup)</loc:CultureListItem>
			<loc:CultureListItem Culture="ja-JP">Japanese (markup)</loc:CultureListItem>
		</loc:CulturePicker>
		<p><asp:Label id="Label1" runat="server">Label (markup)</asp:Label></p>
		<asp:DropDownList id="DropDownList1" runat="server">
			<asp:ListItem>First (markup)</asp:ListItem>
			<asp:ListItem>Second (markup)</asp:ListItem>
		</asp:DropDownList>
	</form>
</body>
</html>
