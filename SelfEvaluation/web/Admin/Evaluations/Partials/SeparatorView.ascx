<%@ Control Language="C#" Inherits="SelfEvaluation.Forms.Partials.SeparatorView" %>
<div class="form-object <%= CssClass() %>" style="<%= ObjectBoxStyles() %>"><hr /></div>
