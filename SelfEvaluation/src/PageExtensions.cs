/*
 * Extension helpers for pages and master pages: they derive the web root and page name from the
 * current request, fill in the configured evaluation title, and show error messages in a panel.
 */
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using SelfEvaluation.Configuration;

public static class PageExtensions
{
    public static string WebRoot(this MasterPage masterPage)
    {
        // Trimming the trailing slash turns a root path of / into an empty string and leaves /App
        // unchanged, so callers can append /page.aspx either way.
        return masterPage.Request.ApplicationPath.TrimEnd('/');
    }

    public static string WebRoot(this Page page)
    {
        return page.Request.ApplicationPath.TrimEnd('/');
    }

    public static string PageName(this MasterPage masterPage)
    {
        // For /Admin/Users/Export.aspx this returns Export.aspx.
        var pageAbsolutePath = masterPage.Page.Request.Url.AbsolutePath;
        FileInfo pageInfo = new FileInfo(pageAbsolutePath);
        return pageInfo.Name;
    }

    public static string PageName(this Page page)
    {
        var pageAbsolutePath = page.Request.Url.AbsolutePath;
        FileInfo pageInfo = new FileInfo(pageAbsolutePath);
        return pageInfo.Name;
    }

    public static string EvaluationTitle(this Page page, int? evaluationYear){
        var title = string.Empty;
        title = SystemSettings.Current.ResponsePageTitle;
        title = title.Replace("{year}", evaluationYear.ToString());
        // With evaluationYear 2024, {academicyear} becomes 2023 - 2024. With null, {year} becomes
        // empty text and {academicyear} becomes just the dash with its spaces.
        title = title.Replace("{academicyear}", ((evaluationYear - 1).ToString() + " - " + evaluationYear.ToString()));

        return title;
    }

    public static void FlashErrors(this Page page, Panel flashPanel, List<string> errors)
    {
        // Earlier messages are cleared first, and the panel is made visible even when the list is
        // empty.
        flashPanel.Controls.Clear();
        
        foreach (var error in errors)
        {
            var errorMessage = new Literal();
            errorMessage.Text = @"<div style=""color: Red;""><em>" + error + "</em></div>";
            flashPanel.Controls.Add(errorMessage);
        }

        flashPanel.Visible = true;
    }
}
