<%@ Page Language="C#" MasterPageFile="~/MasterPages/Admin.master" Inherits="SelfEvaluation.Evaluations.Build" Title="Evaluation form builder" %>
<asp:Content ContentPlaceHolderID="pageBodyContentPlaceHolder" runat="server">
    <style type="text/css">
        .form-object { border: 1px solid #ccc; margin: 6px 0; padding: 6px; }
        .form-object-tools { font-size: 0.9em; margin-bottom: 4px; }
        .form-object-tools a { margin-left: 6px; }
        #object-settings-box { border: 2px solid #888; padding: 8px; margin: 8px 0; }
        .button-increment, .button-decrement { cursor: pointer; margin-left: 4px; font-weight: bold; }
        .button-increment:after { content: "+"; }
        .button-decrement:after { content: "\2212"; }
    </style>
    <p><a href="<%= ResolveUrl("~/Admin/Evaluations/List.aspx") %>">Return to the evaluations</a></p>
    <h1>Evaluation form builder</h1>
    <asp:Panel ID="pnlFlash" runat="server" Visible="false" CssClass="error" />

    <asp:HiddenField ID="hfFormId" runat="server" />
    <asp:HiddenField ID="hfFormObjectsJson" runat="server" Value="[]" />
    <asp:HiddenField ID="hfDeletedFormObjectsJson" runat="server" Value="[]" />
    <asp:HiddenField ID="hfDeletedFormFieldsJson" runat="server" Value="[]" />
    <asp:HiddenField ID="hfLastFormScopeUniqueId" runat="server" Value="0" />

    <asp:Panel ID="pnlOptions" runat="server">
        <p>
            <asp:Label ID="lblDepartment" runat="server" AssociatedControlID="ddlDepartment" Text="Department" /><br />
            <asp:DropDownList ID="ddlDepartment" runat="server" AppendDataBoundItems="true">
                <asp:ListItem Value="" Text="" />
            </asp:DropDownList>
        </p>
        <p>
            <asp:Label ID="lblYear" runat="server" AssociatedControlID="ddlYear" Text="Year" /><br />
            <asp:DropDownList ID="ddlYear" runat="server">
                <asp:ListItem Value="" Text="" />
            </asp:DropDownList>
        </p>
        <p>
            <asp:Label ID="lblReviewType" runat="server" AssociatedControlID="ddlReviewType" Text="Review type" /><br />
            <asp:DropDownList ID="ddlReviewType" runat="server">
                <asp:ListItem Value="" Text="" />
                <asp:ListItem Value="Full" Text="Full" />
                <asp:ListItem Value="Abbreviated" Text="Abbreviated" />
            </asp:DropDownList>
        </p>
        <p>
            <asp:Label ID="lblStatus" runat="server" AssociatedControlID="ddlStatus" Text="Status" /><br />
            <asp:DropDownList ID="ddlStatus" runat="server">
                <asp:ListItem Value="Pending" Text="Pending" />
                <asp:ListItem Value="Active" Text="Active" />
                <asp:ListItem Value="Archived" Text="Archived" />
            </asp:DropDownList>
        </p>
    </asp:Panel>

    <h2>Form</h2>
    <p>
        <label for="new-object-type">Add a form object</label>
        <select id="new-object-type">
            <option value="SingleLineText">Single line text</option>
            <option value="EmailAddress">E-mail address</option>
            <option value="ParagraphText">Paragraph text</option>
            <option value="Checkboxes">Checkboxes</option>
            <option value="CheckedParagraph">Checked paragraph</option>
            <option value="DropDown">Drop-down</option>
            <option value="FileUpload">File upload</option>
            <option value="FileDownload">File download</option>
            <option value="Table">Table</option>
            <option value="PredefinedText">Predefined text</option>
            <option value="LineBreak">Line break</option>
            <option value="Separator">Separator</option>
        </select>
        <input type="button" value="Add" onclick="formBuilder.addObject(document.getElementById('new-object-type').value);" />
    </p>
    <asp:Panel ID="pnlFormObjects" runat="server" CssClass="form-objects" />
    <div id="object-settings-box" style="display: none;">
        <div id="object-settings-body"></div>
        <input type="button" value="Apply" onclick="formBuilder.applySettings();" />
        <input type="button" value="Cancel" onclick="formBuilder.closeSettings();" />
    </div>

    <p>
        <asp:Button ID="btnPreviewForm" runat="server" Text="Save and preview" OnClick="PreviewFormHandler" OnClientClick="formBuilder.store();" />
        <asp:Button ID="btnSaveForm" runat="server" Text="Save" OnClick="SaveFormHandler" OnClientClick="formBuilder.store();" />
    </p>
    <asp:PlaceHolder ID="phPreviewLauncher" runat="server" Visible="false">
        <p>The form is saved. <a href="#" onclick="formBuilder.previewForm(); return false;">Open the preview</a></p>
    </asp:PlaceHolder>

    <script type="text/javascript">
        // The form builder: keeps the form objects as JSON (the shape JsonHelper gives them, read back by
        // FormObjectHelper/FormFieldHelper) in the hidden fields Build.aspx.cs reads, shows each object through
        // Forms/RenderObject.aspx (build mode) and edits it through its settings partial from Forms/RenderSettings.aspx.
        var formBuilder = (function () {
            var hfObjects = document.getElementById('<%= hfFormObjectsJson.ClientID %>');
            var hfDeletedObjects = document.getElementById('<%= hfDeletedFormObjectsJson.ClientID %>');
            var hfDeletedFields = document.getElementById('<%= hfDeletedFormFieldsJson.ClientID %>');
            var hfLastId = document.getElementById('<%= hfLastFormScopeUniqueId.ClientID %>');
            var list = document.getElementById('<%= pnlFormObjects.ClientID %>');
            var settingsBox = document.getElementById('object-settings-box');
            var settingsBody = document.getElementById('object-settings-body');
            var renderObjectUrl = '<%= ResolveUrl("~/Forms/RenderObject.aspx") %>';
            var renderSettingsUrl = '<%= ResolveUrl("~/Forms/RenderSettings.aspx") %>';
            // The objects come back as this script posted them unless the page loaded them from the evaluation.
            var postedBack = <%= (IsPostBack && !phPreviewLauncher.Visible) ? "true" : "false" %>;

            var objects = JSON.parse(hfObjects.value || '[]');
            var deletedObjects = JSON.parse(hfDeletedObjects.value || '[]');
            var deletedFields = JSON.parse(hfDeletedFields.value || '[]');
            var editing = null;

            function htmlEncode(s) {
                return s.replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;').replace(/"/g, '&quot;');
            }
            function htmlDecode(s) {
                var t = document.createElement('textarea');
                t.innerHTML = s;
                return t.value;
            }
            if (postedBack) {
                objects.forEach(function (o) {
                    if (o.objectType == 'PredefinedTextObject') o.properties.bodyText = htmlDecode(o.properties.bodyText || '');
                });
            }

            // New ids: negative (temporary, replaced when saved), counted by the evaluation's LastFormScopeUniqueId.
            function nextUniqueId() {
                var n = (parseInt(hfLastId.value, 10) || 0) + 1;
                hfLastId.value = n;
                return n;
            }
            function find(items, id) {
                return (items || []).filter(function (x) { return x.id == id; })[0];
            }
            function fieldWithKey(o, key) {
                return (o.fields || []).filter(function (f) { return f.key == key; })[0];
            }
            function newField(fieldType, properties, key) {
                var n = nextUniqueId();
                return { id: -n, fieldType: fieldType, key: key || ('Field' + n), name: 'Field' + n, position: 0, properties: properties };
            }
            function labelled(text) {
                return { labelText: text, labelFormatting: { bold: false, italics: false, underline: false },
                    required: false, showWhenEmpty: false, labelWidth: 150, leftMargin: 0, bottomMargin: 10 };
            }
            var newObjectParts = {
                SingleLineText: function () { return { field: newField('TextBoxField', { width: 200, placeHolder: '' }), properties: labelled('Single line text') }; },
                EmailAddress: function () { return { field: newField('TextBoxField', { width: 200, placeHolder: '' }), properties: labelled('E-mail address') }; },
                ParagraphText: function () { return { field: newField('TextAreaField', { width: 400, height: 100 }), properties: labelled('Paragraph text') }; },
                Checkboxes: function () {
                    var p = labelled('Checkboxes');
                    p.layoutColumns = 1;
                    var fields = [newField('CheckboxField', { labelText: 'Choice 1' }), newField('CheckboxField', { labelText: 'Choice 2' })];
                    fields[1].position = 1;
                    return { fields: fields, detailsObject: null, properties: p };
                },
                CheckedParagraph: function () {
                    var fields = [newField('CheckboxField', { labelText: 'Yes' }, 'checkbox'), newField('TextAreaField', { width: 400, height: 100 }, 'textarea')];
                    fields[1].position = 1;
                    return { fields: fields, properties: labelled('Checked paragraph') };
                },
                DropDown: function () {
                    var field = newField('DropDownField', { width: 200 });
                    field.choices = [{ id: -nextUniqueId(), text: 'Choice 1', position: 0, active: true },
                                     { id: -nextUniqueId(), text: 'Choice 2', position: 1, active: true }];
                    return { field: field, detailsObject: null, properties: labelled('Drop-down') };
                },
                FileUpload: function () { return { field: newField('FileUploadField', { width: 300 }), properties: labelled('File upload') }; },
                FileDownload: function () { return { properties: { labelText: 'Download', formFileId: null, leftMargin: 0, bottomMargin: 10 } }; },
                Table: function () {
                    var p = labelled('Table');
                    p.columns = [{ id: 1, title: 'Column 1' }, { id: 2, title: 'Column 2' }];
                    p.rows = 2;
                    var o = { fields: [], properties: p };
                    resizeTable(o);
                    return o;
                },
                PredefinedText: function () { return { properties: { bodyText: '<p>Text</p>', bottomMargin: 10 } }; },
                LineBreak: function () { return { properties: { bottomMargin: 10 } }; },
                Separator: function () { return { properties: { bottomMargin: 10 } }; }
            };

            // A table has one text box field a cell; cells taken away from a saved table are deleted fields.
            function resizeTable(o) {
                var need = o.properties.rows * o.properties.columns.length;
                while (o.fields.length > need) {
                    var f = o.fields.pop();
                    if (f.id > 0) deletedFields.push(f);
                }
                while (o.fields.length < need) o.fields.push(newField('TextBoxField', { width: 100, placeHolder: '' }));
                o.fields.forEach(function (f, i) { f.position = i; });
            }

            // Build.aspx.cs decodes a predefined text's body (HttpUtility.HtmlDecode), so it is posted encoded.
            function forPosting(o) {
                if (o.objectType != 'PredefinedTextObject') return o;
                var copy = JSON.parse(JSON.stringify(o));
                copy.properties.bodyText = htmlEncode(copy.properties.bodyText || '');
                return copy;
            }
            function store() {
                objects.forEach(function (o, i) { o.position = i; });
                hfObjects.value = JSON.stringify(objects.map(forPosting));
                hfDeletedObjects.value = JSON.stringify(deletedObjects);
                hfDeletedFields.value = JSON.stringify(deletedFields);
            }

            function post(url, o, done) {
                var xhr = new XMLHttpRequest();
                xhr.open('POST', url);
                xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
                xhr.onload = function () {
                    done(xhr.status == 200 ? xhr.responseText : '<p class="error">This form object could not be shown.</p>');
                };
                xhr.send('formObject=' + encodeURIComponent(JSON.stringify(o)));
            }
            function renderPreview(o, box) {
                var preview = box.querySelector('.form-object-preview');
                post(renderObjectUrl, o, function (html) { preview.innerHTML = html; });
            }
            function newBox(o) {
                var box = document.createElement('div');
                box.className = 'form-object';
                box.innerHTML = '<div class="form-object-tools">' + o.objectType.replace('Object', '') +
                    ' <a href="#" data-action="edit">Edit</a><a href="#" data-action="up">Up</a>' +
                    '<a href="#" data-action="down">Down</a><a href="#" data-action="delete">Delete</a></div>' +
                    '<div class="form-object-preview"></div>';
                renderPreview(o, box);
                return box;
            }

            function addObject(type) {
                var n = nextUniqueId();
                var o = newObjectParts[type]();
                o.id = -n;
                o.objectType = type + 'Object';
                o.objectKey = 'Object' + n;
                o.position = objects.length;
                objects.push(o);
                list.appendChild(newBox(o));
                store();
                openSettings(o);
            }
            function moveObject(i, step) {
                var j = i + step;
                if (j < 0 || j >= objects.length) return;
                var o = objects[i];
                objects[i] = objects[j];
                objects[j] = o;
                var boxes = list.children;
                if (step < 0) list.insertBefore(boxes[i], boxes[j]);
                else list.insertBefore(boxes[j], boxes[i]);
                store();
            }
            function deleteObject(i) {
                var o = objects.splice(i, 1)[0];
                if (o.id > 0) deletedObjects.push(o);
                list.removeChild(list.children[i]);
                if (editing === o) closeSettings();
                store();
            }

            function openSettings(o) {
                editing = o;
                post(renderSettingsUrl, o, function (html) {
                    var page = new DOMParser().parseFromString(html, 'text/html');
                    var control = page.getElementById('settings-control');
                    settingsBody.innerHTML = control ? control.innerHTML : html;
                    settingsBox.style.display = 'block';
                });
            }
            function closeSettings() {
                editing = null;
                settingsBody.innerHTML = '';
                settingsBox.style.display = 'none';
            }

            function input(id) { return settingsBody.querySelector('[id="' + id + '"]'); }
            function readText(target, name, id) { var e = input(id); if (e) target[name] = e.value; }
            function readInt(target, name, id) { var e = input(id); if (e) target[name] = parseInt(e.value, 10) || 0; }
            function readBool(target, name, id) { var e = input(id); if (e) target[name] = e.checked; }
            function rows(containerId) {
                var c = input(containerId);
                return c ? Array.prototype.slice.call(c.querySelectorAll('[data-field-id]')) : [];
            }
            function rowId(row) { return parseInt(row.getAttribute('data-field-id'), 10); }
            function rowText(row) { return row.querySelector('input').value; }

            function applySettings() {
                var o = editing;
                if (!o) return;
                var p = o.properties;
                readText(p, 'labelText', 'label-text');
                if (p.labelFormatting) {
                    readBool(p.labelFormatting, 'bold', 'field-label-bold');
                    readBool(p.labelFormatting, 'italics', 'field-label-italics');
                    readBool(p.labelFormatting, 'underline', 'field-label-underline');
                }
                readBool(p, 'required', 'field-is-required');
                readBool(p, 'showWhenEmpty', 'show-when-empty');
                readInt(p, 'labelWidth', 'label-width');
                readInt(p, 'leftMargin', 'left-margin');
                readInt(p, 'bottomMargin', 'bottom-margin');
                readInt(p, 'layoutColumns', 'layout-columns');
                readText(p, 'bodyText', 'body-text');
                var formFile = input('form-file');
                if (formFile) p.formFileId = formFile.value ? parseInt(formFile.value, 10) : null;

                var field = o.field || fieldWithKey(o, 'textarea');
                if (field) {
                    readInt(field.properties, 'width', 'field-width');
                    readInt(field.properties, 'height', 'field-height');
                    readText(field.properties, 'placeHolder', 'field-placeholder');
                }
                var checkbox = fieldWithKey(o, 'checkbox');
                if (checkbox) readText(checkbox.properties, 'labelText', 'checkbox-label');

                if (o.objectType == 'CheckboxesObject') {
                    // Checkboxes left out are deleted by Build.aspx.cs itself.
                    o.fields = rows('choices').map(function (row, i) {
                        var f = find(o.fields, rowId(row)) || newField('CheckboxField', { labelText: '' });
                        f.properties.labelText = rowText(row);
                        f.position = i;
                        return f;
                    });
                }
                else if (o.objectType == 'DropDownObject') {
                    // Saved choices left out stay, inactive.
                    var kept = rows('choices').map(function (row, i) {
                        var c = find(o.field.choices, rowId(row)) || { id: -nextUniqueId() };
                        c.text = rowText(row);
                        c.position = i;
                        c.active = true;
                        return c;
                    });
                    o.field.choices.forEach(function (c) {
                        if (kept.indexOf(c) < 0 && c.id > 0) { c.active = false; kept.push(c); }
                    });
                    o.field.choices = kept;
                }
                else if (o.objectType == 'TableObject') {
                    var nextColumnId = 1;
                    p.columns.forEach(function (c) { if (c.id >= nextColumnId) nextColumnId = c.id + 1; });
                    p.columns = rows('columns').map(function (row) {
                        var c = find(p.columns, rowId(row)) || { id: nextColumnId++ };
                        c.title = rowText(row);
                        return c;
                    });
                    readInt(p, 'rows', 'table-rows');
                    resizeTable(o);
                }

                closeSettings();
                store();
                renderPreview(o, list.children[objects.indexOf(o)]);
            }

            // The add and remove buttons of the choices and columns in a settings form.
            settingsBody.addEventListener('click', function (e) {
                var button = e.target;
                if (!/(add|remove)-(choice|column)-button/.test(button.className)) return;
                var row = button.parentNode, container = row.parentNode;
                if (/add-/.test(button.className)) {
                    var copy = row.cloneNode(true);
                    copy.setAttribute('data-field-id', -nextUniqueId());
                    copy.querySelector('input').value = '';
                    container.insertBefore(copy, row.nextSibling);
                }
                else if (container.querySelectorAll('[data-field-id]').length > 1) {
                    container.removeChild(row);
                }
            });

            list.addEventListener('click', function (e) {
                var link = e.target.closest('[data-action]');
                if (!link) return;
                e.preventDefault();
                var i = Array.prototype.indexOf.call(list.children, link.closest('.form-object'));
                var action = link.getAttribute('data-action');
                if (action == 'edit') openSettings(objects[i]);
                else if (action == 'up') moveObject(i, -1);
                else if (action == 'down') moveObject(i, 1);
                else if (action == 'delete' && confirm('Remove this form object?')) deleteObject(i);
            });

            function previewForm() {
                var w = window.open('', 'formPreview');
                w.document.write('<html><head><title>Form preview</title><link rel="stylesheet" href="<%= ResolveUrl("~/Styles/site.css") %>" /></head><body></body></html>');
                w.document.close();
                objects.forEach(function (o) {
                    var div = w.document.createElement('div');
                    w.document.body.appendChild(div);
                    post(renderObjectUrl, o, function (html) { div.innerHTML = html; });
                });
            }

            objects.forEach(function (o) { list.appendChild(newBox(o)); });
            store();

            return { addObject: addObject, applySettings: applySettings, closeSettings: closeSettings, store: store, previewForm: previewForm };
        })();
    </script>
</asp:Content>
