/*
 * Uploads a random PDF through the admin form-file page and downloads it back by its database id.
 * It also checks that a download for an id past every stored row answers 404 with the page's
 * message.
 */
using Xunit;

namespace SelfEvaluation.Tests;

/// <summary>Admin/FormFiles (List, AddOrEdit) with the Partners file store, and FormFileDownload.ashx.</summary>
public class FormFileTests
{
    [Fact]
    public void AFormFileUploadedIsDownloadedByteForByte()
    {
        var admin = new Browser();
        admin.SignIn("admin");
        // The unique login is used only as a file name, so the later SELECT by Filename finds this
        // upload's row and no other.
        var fileName = Db.NewLogin("guide") + ".pdf";
        var data = new byte[70000];
        // A fixed seed makes the 70000 bytes the same on every run.
        new Random(11).NextBytes(data);

        var list = admin.Get("Admin/FormFiles/AddOrEdit.aspx").Submit("btnSaveFormFile", files: new() { ["fuFormFile"] = (fileName, data) });

        Assert.EndsWith("/Admin/FormFiles/List.aspx", list.Url.AbsolutePath);
        var id = Db.Scalar("SELECT Id FROM FormFiles WHERE Filename = @fileName", new { fileName });
        var download = admin.Get("FormFileDownload.ashx?id=" + id);
        Assert.Equal(data, download.Body);
        Assert.Equal("application/pdf", download.Response.Content.Headers.ContentType.MediaType);
        Assert.Contains(fileName, download.Response.Content.Headers.ContentDisposition.ToString());
    }

    [Fact]
    public void AnUnknownFormFileIsNotFound()
    {
        // Adding 1000 to the largest id gives an id no row has; for example, a largest id of 57
        // gives 1057, and an empty table gives 1000.
        var missingId = Convert.ToInt32(Db.Scalar("SELECT ISNULL(MAX(Id), 0) + 1000 FROM FormFiles"));

        var download = new Browser().Get("FormFileDownload.ashx?id=" + missingId);

        Assert.Equal(System.Net.HttpStatusCode.NotFound, download.Status);
        Assert.Contains("Attachment not found.", download.Html);
    }
}
