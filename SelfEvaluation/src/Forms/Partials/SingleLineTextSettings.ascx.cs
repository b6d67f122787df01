/*
 * Renders the settings checkboxes for a single-line text field. Each markup method builds its HTML
 * string from FormFieldHelper.CheckboxMarkup calls, taking the checked state from
 * ViewModel.Properties. ViewModel must be set before any markup method runs, because each one
 * reads it without a null check.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Domain.Entities.FormObjects;
using SelfEvaluation.Helpers;

namespace SelfEvaluation.Forms.Partials
{
  public class SingleLineTextSettings : System.Web.UI.UserControl
  {
    #region public properties

    public SingleLineTextObject ViewModel { get; set; }

    #endregion

    #region protected methods
    protected override void OnLoad(EventArgs e)
    {
    }


    /// <summary>
    /// Joins three checkboxes in bold, italics, underline order, each checked from the matching
    /// LabelFormatting flag and all given "inline" as their last argument.
    /// </summary>
    protected string LabelFormattingControlsMarkup()
    {
      string html = string.Empty;

      html += FormFieldHelper.CheckboxMarkup("field-label-bold", "Bold", ViewModel.Properties.LabelFormatting.Bold, "inline");
      html += FormFieldHelper.CheckboxMarkup("field-label-italics", "Italics", ViewModel.Properties.LabelFormatting.Italics, "inline");
      html +=FormFieldHelper.CheckboxMarkup("field-label-underline", "Underline", ViewModel.Properties.LabelFormatting.Underline, "inline");

      return html;
    }

    /// <summary>
    /// Returns a single checkbox bound to the Required setting.
    /// </summary>
    protected string RequiredControlMarkup()
    {
      string html = string.Empty;

      html += FormFieldHelper.CheckboxMarkup("field-is-required", "Required", ViewModel.Properties.Required, string.Empty);

      return html;
    }

    /// <summary>
    /// Returns a single checkbox bound to the ShowWhenEmpty setting.
    /// </summary>
    protected string ShowWhenEmptyControlMarkup()
    {
      string html = string.Empty;

      html += FormFieldHelper.CheckboxMarkup("show-when-empty", "Show When Empty", ViewModel.Properties.ShowWhenEmpty, string.Empty);

      return html;
    }
    #endregion
  }
}
