<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Admin.Reports.CustomReport" Title="Custom Report" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <h1>Custom report</h1>
    <p><asp:HyperLink ID="hlReturnLink" runat="server" NavigateUrl="~/Admin/Reports/Home.aspx" Text="Return to reports" /></p>
    <p>
        Exclude secondary appointments
        <asp:DropDownList ID="ddlExcludeSecondary" runat="server">
            <asp:ListItem Text="No" Value="No" />
            <asp:ListItem Text="Yes" Value="Yes" />
        </asp:DropDownList>
    </p>
    <p>
        Department
        <asp:DropDownList ID="ddlDepartment" runat="server" AutoPostBack="true" />
        Division
        <asp:DropDownList ID="ddlDivision" runat="server" AutoPostBack="true" />
        Subdivision
        <asp:DropDownList ID="ddlSubdivision" runat="server" />
    </p>
    <asp:HiddenField ID="hfEvaluationsJson" runat="server" />
    <asp:HiddenField ID="hfFormObjectsJson" runat="server" />
    <asp:HiddenField ID="hfDivisionsJson" runat="server" />
    <asp:HiddenField ID="hfSubdivisionsJson" runat="server" />
    <asp:HiddenField ID="hfHospitalTitlesJson" runat="server" />
    <asp:HiddenField ID="hfMedSchoolTitlesJson" runat="server" />
    <h2>Conditions</h2>
    <table id="conditions"></table>
    <p>
        <button type="button" onclick="addCondition()">Add condition</button>
        <button type="button" onclick="runReport()">Run report</button>
    </p>
    <p id="resultCount"></p>
    <table id="results" class="grid"></table>
    <p>
        Export
        <asp:DropDownList ID="ddlExportScope" runat="server">
            <asp:ListItem Text="Selected responses" Value="Selected" />
            <asp:ListItem Text="All responses" Value="All" />
        </asp:DropDownList>
        to
        <asp:DropDownList ID="ddlExportDestination" runat="server">
            <asp:ListItem Text="Excel" Value="Excel" />
            <asp:ListItem Text="E-mail" Value="Email" />
        </asp:DropDownList>
        <asp:Button ID="btnExportExcel" runat="server" Text="Export" OnClick="btnExportExcel_Click" OnClientClick="return exportResponses();" />
        <asp:HiddenField ID="hfExportExpressions" runat="server" />
        <asp:HiddenField ID="hfExportIds" runat="server" />
    </p>
    <script type="text/javascript">
        function field(id) { return document.getElementById(id); }
        function parse(id) { return JSON.parse(field(id).value || '[]'); }
        var evaluations = parse('<%= hfEvaluationsJson.ClientID %>');
        var divisions = parse('<%= hfDivisionsJson.ClientID %>'), subdivisions = parse('<%= hfSubdivisionsJson.ClientID %>');
        var hospitalTitles = parse('<%= hfHospitalTitlesJson.ClientID %>'), medSchoolTitles = parse('<%= hfMedSchoolTitlesJson.ClientID %>');
        var userFields = {
            PrimaryDivision: ['Primary division', divisions], PrimarySubdivision: ['Primary subdivision', subdivisions],
            SecondaryDivision: ['Secondary division', divisions], SecondarySubdivision: ['Secondary subdivision', subdivisions],
            ElrerexTitle: ['Hospital title', hospitalTitles], MedSchoolTitle: ['Medical school title', medSchoolTitles]
        };
        var lastExpressions = [];

        function select(className, options) {
            var s = document.createElement('select');
            s.className = className;
            options.forEach(function (o) { s.add(new Option(o[1], o[0])); });
            return s;
        }
        // The questions of every evaluation: one entry a field, with its form object.
        function questions() {
            var list = [];
            evaluations.forEach(function (e) {
                e.formObjects.slice().sort(function (a, b) { return a.position - b.position; }).forEach(function (o) {
                    var label = e.year + ' ' + e.reviewType + ': ' + (o.properties && o.properties.labelText || o.objectKey);
                    if (o.field) list.push({ object: o, field: o.field, label: label });
                    (o.fields || []).forEach(function (f) { list.push({ object: o, field: f, label: label + ': ' + (f.properties && f.properties.labelText || f.key) }); });
                });
            });
            return list;
        }
        function showSubject(row) {
            var subject = row.querySelector('.subject');
            subject.innerHTML = '';
            if (row.querySelector('.scope').value == 'Answer')
                subject.appendChild(select('question', questions().map(function (q, i) { return [i, q.label]; })));
            else
                subject.appendChild(select('userField', Object.keys(userFields).map(function (k) { return [k, userFields[k][0]]; })));
            subject.firstChild.onchange = function () { showValue(row); };
            showValue(row);
        }
        function showValue(row) {
            var cell = row.querySelector('.value'), input;
            cell.innerHTML = '';
            if (row.querySelector('.scope').value == 'Answer') {
                var q = questions()[row.querySelector('.question').value];
                if (!q) return;
                if (q.field.fieldType == 'CheckboxField') input = select('boolValue', [['true', 'checked'], ['false', 'not checked']]);
                else if (q.field.fieldType == 'DropDownField') input = select('choiceId', q.field.choices.map(function (c) { return [c.id, c.text]; }));
                else { input = document.createElement('input'); input.className = 'stringValue'; }
            } else {
                var key = row.querySelector('.userField').value, values = userFields[key][1];
                input = /Title$/.test(key)
                    ? select('stringValue', values.map(function (t) { return [t.Text, t.Text]; }))
                    : select('intValue', values.map(function (u) { return [u.id, u.name]; }));
            }
            cell.appendChild(input);
        }
        function addCondition() {
            var row = field('conditions').insertRow(-1);
            row.innerHTML = '<td><input type="checkbox" class="openBracket" title="open bracket" /> (</td><td></td><td class="subject"></td><td></td>' +
                '<td class="value"></td><td>) <input type="checkbox" class="closeBracket" title="close bracket" /></td><td></td><td></td>';
            row.cells[1].appendChild(select('scope', [['Answer', 'Answer'], ['User', 'User']]));
            row.cells[3].appendChild(select('operator', [['EqualTo', 'is'], ['NotEqualTo', 'is not']]));
            row.cells[6].appendChild(select('booleanOperator', [['AND', 'and'], ['OR', 'or']]));
            var remove = document.createElement('button');
            remove.type = 'button'; remove.textContent = 'Remove';
            remove.onclick = function () { row.parentNode.removeChild(row); };
            row.cells[7].appendChild(remove);
            row.querySelector('.scope').onchange = function () { showSubject(row); };
            showSubject(row);
        }
        function expressions() {
            return Array.prototype.map.call(field('conditions').rows, function (row) {
                var value = function (c) { var e = row.querySelector('.' + c); return e ? e.value : null; };
                var e = {
                    openBracket: row.querySelector('.openBracket').checked, closeBracket: row.querySelector('.closeBracket').checked,
                    scope: value('scope'), comparisonOperator: value('operator'), booleanOperator: value('booleanOperator'),
                    stringValue: value('stringValue')
                };
                if (e.scope == 'Answer') {
                    var q = questions()[value('question')];
                    e.formObjectId = q.object.id;
                    e.fieldIds = [q.field.id];
                    if (value('boolValue') != null) e.boolValue = value('boolValue') == 'true';
                    if (value('choiceId') != null) {
                        e.choiceId = parseInt(value('choiceId'), 10);
                        e.stringValue = row.querySelector('.choiceId').selectedOptions[0].text;
                    }
                } else {
                    e.userField = value('userField');
                    if (value('intValue') != null) e.intValue = parseInt(value('intValue'), 10);
                }
                return e;
            });
        }
        function runReport() {
            lastExpressions = expressions();
            var body = new URLSearchParams({
                action: 'GetCustomReportResults',
                departmentId: field('<%= ddlDepartment.ClientID %>').value,
                divisionId: field('<%= ddlDivision.ClientID %>').value,
                subdivisionId: field('<%= ddlSubdivision.ClientID %>').value,
                excludeSecondary: field('<%= ddlExcludeSecondary.ClientID %>').value == 'Yes',
                expressions: JSON.stringify(lastExpressions)
            });
            fetch('<%= ResolveUrl("~/HttpActionHandler.aspx") %>', { method: 'POST', body: body, credentials: 'same-origin' })
                .then(function (r) { return r.json(); })
                .then(function (items) {
                    var table = field('results');
                    table.innerHTML = '<tr><th></th><th>Name</th><th>E-mail</th></tr>';
                    items.forEach(function (item) {
                        var row = table.insertRow(-1);
                        row.setAttribute('data-id', item.responseId);
                        row.setAttribute('data-email', item.userEmail || '');
                        row.insertCell(-1).innerHTML = '<input type="checkbox" />';
                        row.insertCell(-1).textContent = item.userDisplayName;
                        row.insertCell(-1).textContent = item.userEmail || '';
                    });
                    field('resultCount').textContent = items.length + ' responses';
                });
        }
        function exportResponses() {
            var all = field('<%= ddlExportScope.ClientID %>').value == 'All';
            var rows = Array.prototype.slice.call(field('results').rows, 1).filter(function (r) { return all || r.querySelector('input').checked; });
            if (field('<%= ddlExportDestination.ClientID %>').value == 'Email') {
                window.location.href = 'mailto:' + rows.map(function (r) { return r.getAttribute('data-email'); }).join(';');
                return false;
            }
            field('<%= hfExportExpressions.ClientID %>').value = JSON.stringify(lastExpressions);
            field('<%= hfExportIds.ClientID %>').value = rows.map(function (r) { return r.getAttribute('data-id'); }).join(',');
            return true;
        }
    </script>
</asp:Content>
