<%@ Control Language="C#" Inherits="SelfEvaluation.Controls.ResponseAddenda" %>
<div class="addenda">
    <h2>Addenda</h2>
    <asp:PlaceHolder ID="phNoAddenda" runat="server" Visible="false">
        <p>No addenda.</p>
    </asp:PlaceHolder>
    <telerik:RadGrid ID="rgResponseAddenda" runat="server" AutoGenerateColumns="false"
        OnNeedDataSource="rgResponseAddenda_NeedDataSource" OnItemDataBound="rgResponseAddenda_ItemDataBound">
        <MasterTableView AutoGenerateColumns="false">
            <Columns>
                <telerik:GridTemplateColumn UniqueName="File" HeaderText="File">
                    <ItemTemplate>
                        <asp:HyperLink ID="hlView" runat="server" Text='<%# Eval("Filename") %>' />
                    </ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn DataField="Size" HeaderText="Size (bytes)" />
                <telerik:GridBoundColumn DataField="CreatedAt" HeaderText="Added" DataFormatString="{0:MM/dd/yyyy}" />
            </Columns>
        </MasterTableView>
    </telerik:RadGrid>
    <asp:Panel ID="pnlUpload" runat="server">
        <asp:FileUpload ID="fuAddendum" runat="server" />
        <asp:Button ID="btnUpload" runat="server" Text="Upload addendum" OnClick="btnUpload_Click" />
    </asp:Panel>
</div>
