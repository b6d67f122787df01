<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.PredefinedTextView" %>
<div class="form-object predefined-text-object" style="<%= ObjectBoxStyles() %>"><%= EncodedBodyText() %></div>
