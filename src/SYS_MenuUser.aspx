<%@ Page Language="C#" AutoEventWireup="true" Inherits="SYS_MenuUser" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="Stubs" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="Stubs" Namespace="System.Web.UI.WebControls" TagPrefix="asp" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>使用者權限</title>
    <script type="text/javascript">
        function OnPopUp(id) {
            document.getElementById('ASPxPopupControl1').style.display = 'block';
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <dxe:ASPxHyperLink ID="ASPxHyperLink1" runat="server" Text="主畫面" NavigateUrl="~/MainPage.aspx?Sel=SYS_MenuUser" />
        <dxtc:ASPxPageControl ID="ASPxPageControl1" runat="server">
            <dxwgv:ASPxGridView ID="ASPxGridView1" runat="server" DataSourceID="EntityDataSource1" KeyFieldName="MsgId"
                OnCellEditorInitialize="ASPxGridView1_CellEditorInitialize" OnInitNewRow="ASPxGridView1_InitNewRow"
                OnStartRowEditing="ASPxGridView1_StartRowEditing" OnRowValidating="ASPxGridView1_RowValidating"
                OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating"
                OnRowDeleted="ASPxGridView1_RowDeleted" OnDetailRowExpandedChanged="ASPxGridView1_DetailRowExpandedChanged"
                OnHtmlRowCreated="ASPxGridView1_HtmlRowCreated" OnHtmlDataCellPrepared="ASPxGridView1_HtmlDataCellPrepared"
                OnHeaderFilterFillItems="ASPxGridView1_HeaderFilterFillItems">
                <Columns>
                    <dxwgv:GridViewCommandColumn ShowNewButton="True" ShowEditButton="True" ShowDeleteButton="True" />
                    <dxwgv:GridViewDataColumn FieldName="USER_ID" Caption="帳號" />
                    <dxwgv:GridViewDataColumn FieldName="USER_PASSWD" Caption="密碼" Visible="False">
                        <EditFormSettings Visible="True" />
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="USER_NAME" Caption="名稱" />
                    <dxwgv:GridViewDataColumn FieldName="USER_DEPT" Caption="部門">
                        <EditItemTemplate>
                            <dxe:ASPxComboBox ID="cbUSER_DEPT" runat="server" DataSourceID="edsSYS_dept" ValueField="USER_DEPT" TextField="DEPT_NAME" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="USER_PREM" Caption="等級">
                        <DataItemTemplate><dxe:ASPxLabel ID="labUSER_PREM" runat="server" /></DataItemTemplate>
                        <EditItemTemplate>
                            <dxe:ASPxComboBox ID="cbUSER_PREM" runat="server" DataSourceID="edsSYS_usedlevel" ValueField="USER_PREM" TextField="LEVEL_NAME" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="NO_STORE" Caption="門市">
                        <Settings AllowHeaderFilter="True" />
                        <DataItemTemplate><dxe:ASPxLabel ID="labNO_STORE" runat="server" /></DataItemTemplate>
                        <EditItemTemplate>
                            <dxe:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat" ValueField="NO_STORE" TextField="NM_STORE" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="CANCEL" Caption="停用">
                        <DataItemTemplate><dxe:ASPxLabel ID="labCANCEL" runat="server" /></DataItemTemplate>
                        <EditItemTemplate>
                            <dxe:ASPxComboBox ID="cbCANCEL" runat="server" DataSourceID="edsSYS_YNflag" ValueField="YN_FLAG" TextField="YN_TEXT" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="Client_ID" Caption="LINE">
                        <DataItemTemplate><dxe:ASPxLabel ID="labClient_ID" runat="server" /></DataItemTemplate>
                        <EditItemTemplate>
                            <dxe:ASPxCheckBoxList ID="ASPxCheckBoxList1" runat="server" DataSourceID="edsLINE_clientdoc" DataValueField="Client_ID" DataTextField="Client_NAME" RepeatDirection="Horizontal" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                    <dxwgv:GridViewDataColumn FieldName="TEL1" Caption="電話1" />
                    <dxwgv:GridViewDataColumn FieldName="TEL2" Caption="電話2" />
                    <dxwgv:GridViewDataColumn FieldName="EMAIL" Caption="EMAIL" />
                    <dxwgv:GridViewDataColumn FieldName="USER_MEMO" Caption="備註" />
                    <dxwgv:GridViewDataColumn FieldName="CREATE_ID" Caption="建立者" />
                    <dxwgv:GridViewDataColumn FieldName="CREATE_DT" Caption="建立時間" />
                    <dxwgv:GridViewDataColumn FieldName="IMG" Caption="圖像">
                        <EditItemTemplate>
                            <dxe:ASPxHyperLink ID="ASPxHyperLink2" runat="server" OnLoad="ASPxHyperLink2_Load" />
                        </EditItemTemplate>
                    </dxwgv:GridViewDataColumn>
                </Columns>
                <Templates>
                    <DetailRow>
                        <dxe:ASPxComboBox ID="ASPxComboBox3" runat="server" DataSourceID="EntityDataSource4" ValueField="PROC_NAME" TextField="PROC_NAME"
                            AppendDataBoundItems="True" OnButtonClick="ASPxComboBox3_ButtonClick">
                            <asp:ListItem Text="" Value="" />
                        </dxe:ASPxComboBox>
                        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                        <dxwgv:ASPxGridView ID="ASPxGridView2" runat="server" DataSourceID="EntityDataSource5" KeyFieldName="MsgId"
                            OnHtmlRowCreated="ASPxGridView2_HtmlRowCreated" OnHtmlDataCellPrepared="ASPxGridView2_HtmlDataCellPrepared">
                            <Columns>
                                <dxwgv:GridViewDataColumn FieldName="PROC_NAME" Caption="作業名稱" />
                                <dxwgv:GridViewDataColumn FieldName="PROC_TEXT" Caption="作業說明">
                                    <DataItemTemplate><dxe:ASPxLabel ID="labPROC_TEXT" runat="server" /></DataItemTemplate>
                                </dxwgv:GridViewDataColumn>
                                <dxwgv:GridViewDataColumn FieldName="SYS_GROUP" Caption="系統群組">
                                    <DataItemTemplate><dxe:ASPxLabel ID="labSYS_GROUP" runat="server" /></DataItemTemplate>
                                </dxwgv:GridViewDataColumn>
                            </Columns>
                        </dxwgv:ASPxGridView>
                    </DetailRow>
                </Templates>
            </dxwgv:ASPxGridView>
        </dxtc:ASPxPageControl>

        <dxpc:ASPxPopupControl ID="ASPxPopupControl1" runat="server"
            style="display:none; position:fixed; top:60px; left:60px; padding:8px; background:#fff; border:1px solid #888">
            <dxp:ASPxPanel ID="ASPxPanel1" runat="server">
                <dxe:ASPxHyperLink ID="ASPxHyperLink2" runat="server" OnLoad="ASPxHyperLink2_Load" />
            </dxp:ASPxPanel>
            <dxp:ASPxPanel ID="ASPxPanel2" runat="server">
                <asp:FileUpload ID="FileUpload1" runat="server" />
                <dxe:ASPxButton ID="btnFileUpload" runat="server" Text="上傳" OnClick="btnFileUpload_Click" />
                <dxe:ASPxTextBox ID="ASPxTextBox4" runat="server" />
                <dxe:ASPxButton ID="ASPxButton2" runat="server" Text="更新" OnClick="ASPxButton2_Click" />
                <dxe:ASPxButton ID="ASPxButton3" runat="server" Text="關閉" UseSubmitBehavior="False"
                    OnClientClick="document.getElementById('ASPxPopupControl1').style.display='none'; return false;" />
            </dxp:ASPxPanel>
        </dxpc:ASPxPopupControl>

        <asp:EntityDataSource ID="EntityDataSource1" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="SYS_userdat" EnableInsert="True" EnableUpdate="True" EnableDelete="True" />
        <asp:EntityDataSource ID="edsSYS_dept" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="SYS_dept" />
        <asp:EntityDataSource ID="edsSYS_usedlevel" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="SYS_usedlevel" />
        <asp:EntityDataSource ID="edsPOS_storedat" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="POS_storedat" />
        <asp:EntityDataSource ID="edsSYS_YNflag" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="SYS_YNflag" />
        <asp:EntityDataSource ID="edsLINE_clientdoc" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="LINE_clientdoc" />
        <asp:EntityDataSource ID="EntityDataSource4" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities" EntitySetName="SYS_procdat" />
        <asp:EntityDataSource ID="EntityDataSource5" runat="server" ConnectionString="name=NEWPMSEntities" DefaultContainerName="NEWPMSEntities"
            EntitySetName="SYS_usermenu" Where="it.USER_ID = @USER_ID">
            <WhereParameters>
                <asp:Parameter Name="USER_ID" Type="String" />
            </WhereParameters>
        </asp:EntityDataSource>
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:NEWPMSEntities %>"
            ProviderName="<%$ ConnectionStrings:NEWPMSEntities.ProviderName %>" />
    </form>
</body>
</html>
