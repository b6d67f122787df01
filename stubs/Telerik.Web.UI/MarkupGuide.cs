// STAND-IN for Telerik.Web.UI (Telerik's paid control suite, not served here): what .aspx/.ascx markup may use.
// The assembly holds only what this project's code calls and what its markup needs to declare those controls:
// RadGrid (RadGrid.cs, GridColumns.cs), RadComboBox (RadComboBox.cs), RadWindow (RadWindow.cs),
// RadScriptManager (RadScriptManager.cs). Anything not listed here is not there.
//
// Tag prefix: register it once in Web.config
//     <system.web><pages><controls>
//       <add tagPrefix="telerik" namespace="Telerik.Web.UI" assembly="Telerik.Web.UI" />
//     </controls></pages></system.web>
// or per page: <%@ Register TagPrefix="telerik" Namespace="Telerik.Web.UI" Assembly="Telerik.Web.UI" %>
// Controls derive from System.Web's WebControl: ID, runat, Visible, CssClass, Width, Height, Style... work as usual,
// and an attribute a control does not know is written out as an HTML attribute (no error). The grid columns and
// combo box items are not controls: on them only the attributes listed below are allowed.
//
// <telerik:RadScriptManager ID=".." runat="server" />      System.Web's ScriptManager (one per page, in the form).
//
// <telerik:RadGrid ID=".." runat="server"
//     AllowPaging="true|false (false)" AllowSorting="true|false (false)" AutoGenerateColumns="true|false (true!)"
//     PageSize="n (10)" CssClass=".."
//     OnNeedDataSource="handler(object, GridNeedDataSourceEventArgs)"
//     OnItemDataBound="handler(object, GridItemEventArgs)"
//     OnPageSizeChanged="handler(object, GridPageSizeChangedEventArgs)">
//   <MasterTableView DataKeyNames="Id" PageSize="25" AutoGenerateColumns="false" AllowPaging=".." AllowSorting=".."
//       NoMasterRecordsText="No records to display." CssClass="(rgMasterTable)" Width="100%">
//     <Columns>
//       <telerik:GridBoundColumn DataField="Name" HeaderText="Name" UniqueName="(DataField)"
//           DataFormatString="{0:MM/dd/yyyy}" HtmlEncode="true|false (true)" SortExpression="(DataField)"
//           Visible="true|false" HeaderStyle-Width="100px" ItemStyle-CssClass=".." />
//       <telerik:GridTemplateColumn UniqueName="Actions" HeaderText="Actions" SortExpression="">
//         <ItemTemplate> any controls; <%# Eval("Field") %> and Container.DataItem work;
//                        the code finds them with e.Item.FindControl("ID") </ItemTemplate>
//       </telerik:GridTemplateColumn>
//       <telerik:GridHyperLinkColumn HeaderText="Link" UniqueName=".." DataTextField="Name" DataTextFormatString=".."
//           Text="(when no DataTextField)" DataNavigateUrlFields="Id" DataNavigateUrlFormatString="Edit.aspx?id={0}"
//           NavigateUrl="(when no DataNavigateUrlFields)" Target="_blank" />
//     </Columns>
//   </MasterTableView>
// </telerik:RadGrid>
// Every column also takes HeaderText, UniqueName, SortExpression, Visible, and HeaderStyle / ItemStyle (a
// TableItemStyle: HeaderStyle-Width=".." or an inner <ItemStyle CssClass=".." Width=".." />). HeaderText is written
// as HTML. AutoGenerateColumns is true unless set (as Telerik's): set AutoGenerateColumns="false" when declaring the
// columns. The page size combo of the pager is the grid's own (FindControl("PageSizeComboBox") on the GridPagerItem);
// the project's ItemDataBound handlers fill it with 25/50/100 and select the grid's PageSize in it, so grids with
// AllowPaging="true" whose page handles the pager item need PageSize="25", "50" or "100".
// Rendered: <div id="{ID}" class="RadGrid {CssClass}"><table id="{ID}_ctl00" class="rgMasterTable">
//   <thead><tr><th>..</th>..</tr></thead>  (with AllowSorting, a sortable header is a postback link)
//   <tbody><tr id="{ID}_r{i}" class="rgRow|rgAltRow"><td>..</td>..</tr>..  or <tr class="rgNoRecords"><td>{text}</td></tr>
//   <tfoot><tr class="rgPager"><td> pager links, "Page size:" <select name="{ID}$p$PageSizeComboBox">, "{n} items in
//   {m} pages" </td></tr></tfoot></table></div>
// Form names inside rows: {grid UniqueID}$r{i}${control ID} (e.g. rgQueue$r0$cbSelect); pager links post back with
// __EVENTTARGET = {grid UniqueID}$p$page{n} (also $p$prev, $p$next); a page size change posts
// {grid UniqueID}$p$PageSizeComboBox = "50" with that name as __EVENTTARGET; a sort link is {grid UniqueID}$h$ctlNN.
//
// <telerik:RadComboBox ID=".." runat="server" AutoPostBack="true|false"
//     OnSelectedIndexChanged="handler(object, RadComboBoxSelectedIndexChangedEventArgs)">
//   <Items><telerik:RadComboBoxItem Text="One" Value="(Text)" Selected="true|false" /></Items>
// </telerik:RadComboBox>
// Rendered as <select name="{UniqueID}"> (onchange posts back when AutoPostBack).
//
// <telerik:RadWindow ID=".." runat="server" Title=".." VisibleOnPageLoad="true|false (false)" Width="400px">
//   <ContentTemplate> controls; they are the page's own fields (e.g. EditResponse's btnUseLastYear) </ContentTemplate>
// </telerik:RadWindow>
// Rendered as <div id="{ID}" class="RadWindow" [style="display:none;"]><div class="rwTitle">..</div>
// <div class="rwContent">..</div></div>: hidden unless VisibleOnPageLoad="true" (there is no popup script); the
// controls inside keep their own names (not prefixed) and post back as usual.
namespace Telerik.Web.UI
{
}
