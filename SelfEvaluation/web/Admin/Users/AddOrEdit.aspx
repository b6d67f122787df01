<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Users.AddOrEdit" Title="User" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <a href="<%= ResolveUrl("~/Admin/Users/List.aspx") %>">Return to the user list</a>
    <h1><asp:Literal ID="ltrPageTitle" runat="server" Text="Add User" /></h1>
    <asp:Panel ID="pnlErrors" runat="server" Visible="false" CssClass="error" />
    <asp:Panel ID="pnlInputForm" runat="server">
        <asp:HiddenField ID="hfDepartmentLookup" runat="server" />
        <asp:HiddenField ID="hfDivisionLookup" runat="server" />
        <asp:HiddenField ID="hfSubdivisionLookup" runat="server" />
        <asp:HiddenField ID="hfAssignmentLookup" runat="server" />

        <fieldset>
            <legend>Account</legend>
            <p>
                <asp:Label ID="lblLogin" runat="server" AssociatedControlID="tbLogin" Text="Username" /><span class="required-indicator">*</span><br />
                <asp:TextBox ID="tbLogin" runat="server" />
            </p>
            <p>
                <asp:Label ID="lblPartnersUser" runat="server" AssociatedControlID="ddlPartnersUser" Text="Partners user" /><br />
                <asp:DropDownList ID="ddlPartnersUser" runat="server" AutoPostBack="true">
                    <asp:ListItem Text="No" Value="No" />
                    <asp:ListItem Text="Yes" Value="Yes" />
                </asp:DropDownList>
            </p>
            <asp:Panel ID="pnlPassword" runat="server">
                <p>
                    <asp:Label ID="lblPassword" runat="server" AssociatedControlID="tbPassword" Text="Password (leave empty to keep the current one)" /><br />
                    <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
                </p>
            </asp:Panel>
            <p>
                <asp:Label ID="lblFirstName" runat="server" AssociatedControlID="tbFirstName" Text="First name" /><span class="required-indicator">*</span><br />
                <asp:TextBox ID="tbFirstName" runat="server" />
            </p>
            <p>
                <asp:Label ID="lblLastName" runat="server" AssociatedControlID="tbLastName" Text="Last name" /><span class="required-indicator">*</span><br />
                <asp:TextBox ID="tbLastName" runat="server" />
            </p>
            <p>
                <asp:Label ID="lblEmail" runat="server" AssociatedControlID="tbEmail" Text="Email" /><br />
                <asp:TextBox ID="tbEmail" runat="server" />
            </p>
            <asp:Panel ID="pnlSearchCAPS" runat="server">
                <p>
                    Search CAPS: first name <input type="text" id="capsFirst" /> last name <input type="text" id="capsLast" />
                    <input type="button" value="Search" onclick="searchCaps();" />
                </p>
                <ul id="capsResults"></ul>
            </asp:Panel>
        </fieldset>

        <fieldset>
            <legend>Role</legend>
            <p>
                <asp:Label ID="lblUserType" runat="server" AssociatedControlID="ddlUserType" Text="User type" /><span class="required-indicator">*</span><br />
                <asp:DropDownList ID="ddlUserType" runat="server" AutoPostBack="true" />
            </p>
            <asp:PlaceHolder ID="phCanAssumeDelegateRole" runat="server" Visible="false">
                <p><asp:CheckBox ID="cbCanAssumeDelegateRole" runat="server" Text="Can assume the delegate role" /></p>
            </asp:PlaceHolder>
            <p><asp:CheckBox ID="cbCanBeDelegate" runat="server" Text="Can be a delegate" /></p>
            <p><asp:CheckBox ID="cbExcludeFromWorkflow" runat="server" Text="Exclude from workflow" /></p>
            <p><asp:CheckBox ID="cbAbbreviatedReview" runat="server" Text="Abbreviated review" /></p>
            <p><asp:CheckBox ID="cbExcludeFromReminders" runat="server" Text="Exclude from reminders" /></p>
            <p>
                <asp:Label ID="lblEvaluationRequired" runat="server" AssociatedControlID="ddlEvaluationRequired" Text="Primary evaluation required" /><br />
                <asp:DropDownList ID="ddlEvaluationRequired" runat="server">
                    <asp:ListItem Text="" Value="" />
                    <asp:ListItem Text="Yes" Value="Yes" />
                    <asp:ListItem Text="No" Value="No" />
                </asp:DropDownList>
                <asp:Label ID="lblNotRequiredReason" runat="server" AssociatedControlID="ddlNotRequiredReason" Text="if not, why" />
                <asp:DropDownList ID="ddlNotRequiredReason" runat="server">
                    <asp:ListItem Text="" Value="" />
                    <asp:ListItem Text="Other" Value="Other" />
                </asp:DropDownList>
                <asp:TextBox ID="tbNotRequiredOther" runat="server" ToolTip="Other reason" />
            </p>
            <p>
                <asp:Label ID="lblSecondaryEvaluationRequired" runat="server" AssociatedControlID="ddlSecondaryEvaluationRequired" Text="Secondary evaluation required" /><br />
                <asp:DropDownList ID="ddlSecondaryEvaluationRequired" runat="server">
                    <asp:ListItem Text="" Value="" />
                    <asp:ListItem Text="Yes" Value="Yes" />
                    <asp:ListItem Text="No" Value="No" />
                </asp:DropDownList>
                <asp:Label ID="lblSecondaryNotRequiredReason" runat="server" AssociatedControlID="ddlSecondaryNotRequiredReason" Text="if not, why" />
                <asp:DropDownList ID="ddlSecondaryNotRequiredReason" runat="server">
                    <asp:ListItem Text="" Value="" />
                    <asp:ListItem Text="Other" Value="Other" />
                </asp:DropDownList>
                <asp:TextBox ID="tbSecondaryNotRequiredOther" runat="server" ToolTip="Other reason" />
            </p>
        </fieldset>

        <asp:Panel ID="pnlFacultyOptions" runat="server" Visible="false">
            <fieldset>
                <legend>Department and delegates</legend>
                <p>
                    <asp:Label ID="lblDepartment" runat="server" AssociatedControlID="ddlDepartment" Text="Department" /><br />
                    <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
                </p>
                <p>
                    <asp:Label ID="lblPrimaryDivision" runat="server" AssociatedControlID="ddlPrimaryDivision" Text="Primary division" /><br />
                    <asp:DropDownList ID="ddlPrimaryDivision" runat="server" AutoPostBack="true" />
                    <asp:Label ID="lblPrimarySubdivision" runat="server" AssociatedControlID="ddlPrimarySubdivision" Text="subdivision" />
                    <asp:DropDownList ID="ddlPrimarySubdivision" runat="server" AutoPostBack="true" />
                </p>
                <p>
                    <asp:Literal ID="ltrRelatedUserFieldLabel" runat="server" /><br />
                    <asp:DropDownList ID="ddlRelatedUser" runat="server" />
                </p>
                <p>
                    <asp:Label ID="lblSecondaryDivision" runat="server" AssociatedControlID="ddlSecondaryDivision" Text="Secondary division" /><br />
                    <asp:DropDownList ID="ddlSecondaryDivision" runat="server" AutoPostBack="true" />
                    <asp:Label ID="lblSecondarySubdivision" runat="server" AssociatedControlID="ddlSecondarySubdivision" Text="subdivision" />
                    <asp:DropDownList ID="ddlSecondarySubdivision" runat="server" AutoPostBack="true" />
                </p>
                <p>
                    <asp:Literal ID="ltrSecondaryRelatedUserFieldLabel" runat="server" /><br />
                    <asp:DropDownList ID="ddlSecondaryRelatedUser" runat="server" />
                </p>
                <p>
                    <asp:Label ID="lblClinicalDivision" runat="server" AssociatedControlID="ddlClinicalDivision" Text="Clinical division" /><br />
                    <asp:DropDownList ID="ddlClinicalDivision" runat="server" />
                </p>
            </fieldset>
            <fieldset>
                <legend>Titles</legend>
                <p>
                    <asp:Label ID="lblHospitalTitle" runat="server" AssociatedControlID="ddlHospitalTitle" Text="Hospital title" /><br />
                    <asp:DropDownList ID="ddlHospitalTitlePrefix" runat="server">
                        <asp:ListItem Text="" Value="" />
                        <asp:ListItem Text="Acting" Value="Acting" />
                        <asp:ListItem Text="Interim" Value="Interim" />
                    </asp:DropDownList>
                    <asp:DropDownList ID="ddlHospitalTitle" runat="server" />
                    effective <asp:TextBox ID="tbHospitalEffectiveDate" runat="server" ToolTip="MM/dd/yyyy" />
                    inactive <asp:TextBox ID="tbHospitalInactiveDate" runat="server" ToolTip="MM/dd/yyyy" />
                </p>
                <p>
                    <asp:Label ID="lblMedicalSchoolTitle" runat="server" AssociatedControlID="ddlMedicalSchoolTitle" Text="Medical school title" /><br />
                    <asp:DropDownList ID="ddlMedicalSchoolTitlePrefix" runat="server">
                        <asp:ListItem Text="" Value="" />
                        <asp:ListItem Text="Acting" Value="Acting" />
                        <asp:ListItem Text="Interim" Value="Interim" />
                    </asp:DropDownList>
                    <asp:DropDownList ID="ddlMedicalSchoolTitle" runat="server" />
                    effective <asp:TextBox ID="tbMedicalSchoolEffectiveDate" runat="server" ToolTip="MM/dd/yyyy" />
                    inactive <asp:TextBox ID="tbMedicalSchoolInactiveDate" runat="server" ToolTip="MM/dd/yyyy" />
                </p>
                <p>
                    <asp:Label ID="lblYearsInRank" runat="server" AssociatedControlID="tbYearsInRank" Text="Years in rank" /><br />
                    <asp:TextBox ID="tbYearsInRank" runat="server" />
                </p>
            </fieldset>
        </asp:Panel>

        <asp:Panel ID="pnlAdministratorOptions" runat="server" Visible="false">
            <fieldset>
                <legend>Administrator assignments</legend>
                <ul id="assignmentList"></ul>
                <p>
                    <select id="assignmentDepartment" onchange="fillAssignmentDivisions();"></select>
                    <select id="assignmentDivision" onchange="fillAssignmentSubdivisions();"></select>
                    <select id="assignmentSubdivision"></select>
                    <input type="button" value="Add assignment" onclick="addAssignment();" />
                </p>
            </fieldset>
        </asp:Panel>

        <asp:Button ID="btnSaveUser" runat="server" Text="Save user" OnClick="btnSaveUser_Click" />
    </asp:Panel>

    <script type="text/javascript">
        // Administrator assignments: the JSON of hfAssignmentLookup, edited with the department, division and
        // subdivision lookups the page writes.
        function lookup(id) { var v = document.getElementById(id).value; return v ? JSON.parse(v) : []; }
        var departments = lookup('<%= hfDepartmentLookup.ClientID %>');
        var divisions = lookup('<%= hfDivisionLookup.ClientID %>');
        var subdivisions = lookup('<%= hfSubdivisionLookup.ClientID %>');
        var assignmentField = document.getElementById('<%= hfAssignmentLookup.ClientID %>');

        function nameOf(list, id) { for (var i = 0; i < list.length; i++) if (list[i].id == id) return list[i].name; return ''; }
        function fillSelect(select, items, empty) {
            select.options.length = 0;
            if (empty !== null) select.options.add(new Option(empty, '0'));
            for (var i = 0; i < items.length; i++) select.options.add(new Option(items[i].name, items[i].id));
        }
        function fillAssignmentDivisions() {
            var departmentId = document.getElementById('assignmentDepartment').value;
            fillSelect(document.getElementById('assignmentDivision'), divisions.filter(function (d) { return d.departmentId == departmentId; }), '(whole department)');
            fillAssignmentSubdivisions();
        }
        function fillAssignmentSubdivisions() {
            var divisionId = document.getElementById('assignmentDivision').value;
            fillSelect(document.getElementById('assignmentSubdivision'), subdivisions.filter(function (s) { return s.divisionId == divisionId; }), '(whole division)');
        }
        function showAssignments() {
            var list = document.getElementById('assignmentList');
            if (!list) return;
            var assignments = lookup('<%= hfAssignmentLookup.ClientID %>');
            list.innerHTML = '';
            assignments.forEach(function (a, index) {
                var item = document.createElement('li');
                item.appendChild(document.createTextNode([nameOf(departments, a.departmentId), nameOf(divisions, a.divisionId), nameOf(subdivisions, a.subdivisionId)].filter(Boolean).join(' / ') + ' '));
                var remove = document.createElement('input');
                remove.type = 'button'; remove.value = 'Remove';
                remove.onclick = function () { assignments.splice(index, 1); assignmentField.value = JSON.stringify(assignments); showAssignments(); };
                item.appendChild(remove);
                list.appendChild(item);
            });
        }
        function addAssignment() {
            var assignments = lookup('<%= hfAssignmentLookup.ClientID %>');
            assignments.push({
                departmentId: parseInt(document.getElementById('assignmentDepartment').value, 10),
                divisionId: parseInt(document.getElementById('assignmentDivision').value || '0', 10),
                subdivisionId: parseInt(document.getElementById('assignmentSubdivision').value || '0', 10)
            });
            assignmentField.value = JSON.stringify(assignments);
            showAssignments();
        }
        if (document.getElementById('assignmentDepartment')) {
            fillSelect(document.getElementById('assignmentDepartment'), departments, null);
            fillAssignmentDivisions();
            showAssignments();
        }

        // CAPS: the search and applicant services fill the names and e-mail address.
        function getJson(url, done) {
            var request = new XMLHttpRequest();
            request.onload = function () { done(JSON.parse(request.responseText)); };
            request.open('GET', url);
            request.send();
        }
        function searchCaps() {
            var url = '<%= ResolveUrl("~/Services/SearchCAPS.aspx") %>?first=' + encodeURIComponent(document.getElementById('capsFirst').value) +
                '&last=' + encodeURIComponent(document.getElementById('capsLast').value);
            getJson(url, function (applicants) {
                var results = document.getElementById('capsResults');
                results.innerHTML = '';
                applicants.forEach(function (applicant) {
                    var item = document.createElement('li');
                    var link = document.createElement('a');
                    link.href = '#';
                    link.appendChild(document.createTextNode(applicant.LastName + ', ' + applicant.FirstName + ' ' + (applicant.MiddleName || '') + ' (' + applicant.DOB + ')'));
                    link.onclick = function () { useCapsApplicant(applicant.ApplicantID); return false; };
                    item.appendChild(link);
                    results.appendChild(item);
                });
            });
        }
        function useCapsApplicant(applicantId) {
            getJson('<%= ResolveUrl("~/Services/getCAPSApplicant.aspx") %>?applicantid=' + encodeURIComponent(applicantId), function (applicant) {
                document.getElementById('<%= tbFirstName.ClientID %>').value = applicant.FirstName;
                document.getElementById('<%= tbLastName.ClientID %>').value = applicant.LastName;
                document.getElementById('<%= tbEmail.ClientID %>').value = applicant.EmailAddress;
            });
        }
    </script>
</asp:Content>
