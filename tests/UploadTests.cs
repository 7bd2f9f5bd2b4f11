/*
 * Runs App's two view models against a real local site started by Program.StartSite, with the
 * site's files in the site subfolder of a fresh temporary folder. Each test gets its own instance,
 * and with it its own folder, site and App. Dispose stops the site and deletes the folder. Uploads
 * finish on another thread, so the tests poll with WaitFor instead of awaiting a task.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using SimpleMVVMFileUpload;
using Xunit;

/// <summary>The upload and file list jobs, through App.</summary>
public class UploadTests : IDisposable
{
    private readonly string _Folder = Directory.CreateTempSubdirectory().FullName;
    private readonly WebApplication _Site;
    private readonly App _App = new App();

    public UploadTests()
    {
        // Port 0 lets the system pick a free port, and Host.Source is then built from the address
        // the site reports.
        _Site = Program.StartSite("http://127.0.0.1:0", _Folder + "/site");
        _App.Host.Source = new Uri(_Site.Urls.First() + "/ClientBin/SimpleMVVMFileUpload.xap");
    }

    public void Dispose()
    {
        _Site.StopAsync().Wait();
        Directory.Delete(_Folder, true);
    }

    /// <summary>
    /// Polls up to 300 times at 100 ms, about 30 seconds, then asserts once more so that a timeout
    /// fails the test.
    /// </summary>
    private static void WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 300 && !done(); i++)
            Thread.Sleep(100);
        Assert.True(done());
    }

    [Fact]
    public void UploadSendsTheFileInPiecesThenReloadsTheList()
    {
        ADefUploadControlViewModel upload = _App.UploadControlViewModel;
        byte[] bytes = new byte[9000000];
        // A fixed seed gives the same content on every run.
        new Random(1).NextBytes(bytes);
        File.WriteAllBytes(_Folder + "/big.bin", bytes);
        string percents = "";
        upload.PropertyChanged += (s, e) =>
        {
            // Records each percentage and whether the command could run at that moment. The
            // expected string has no "enabled", so the command stays disabled through the last
            // step.
            if (e.PropertyName == "FileuploadPercentProperty")
                percents += upload.FileuploadPercentProperty + (upload.UploadFileCommand.CanExecute(null) ? " enabled;" : ";");
        };
        upload.SelectedFileProperty = new FileInfo(_Folder + "/big.bin");
        upload.UploadFileCommand.Execute(null);
        WaitFor(() => !upload.Uploading);
        // Three steps fit pieces of 4,194,304 bytes: 46 and 93 are the truncated shares after one
        // and two pieces.
        Assert.Equal("46 %;93 %;100 %;", percents);
        Assert.Equal(bytes, File.ReadAllBytes(_Folder + "/site/big.bin"));
        // A successful upload clears the selection.
        Assert.Null(upload.SelectedFileProperty);
        // The list reload gets its own wait, since it may land after Uploading turns false.
        WaitFor(() => _App.MainViewModel.FilesProperty.Contains("big.bin"));
    }

    [Fact]
    public void UploadWithNothingPickedDoesNothing()
    {
        _App.UploadControlViewModel.UploadFileCommand.Execute(null);
        Assert.False(_App.UploadControlViewModel.Uploading);
        // StartSite created the site folder, so it exists and must still be empty.
        Assert.Empty(Directory.GetFiles(_Folder + "/site"));
    }

    [Fact]
    public void UploadToAnAddressWithNoHandlerEndsInErrorAndCanBeRetried()
    {
        var upload = _App.UploadControlViewModel;
        File.WriteAllText(_Folder + "/small.txt", "small");
        // Moves Source under /none, where no handler is mapped, so the upload is sent to an
        // address with no handler.
        _App.Host.Source = new Uri(_Site.Urls.First() + "/none/ClientBin/SimpleMVVMFileUpload.xap");
        upload.SelectedFileProperty = new FileInfo(_Folder + "/small.txt");
        upload.UploadFileCommand.Execute(null);
        WaitFor(() => !upload.Uploading);
        // The selection is kept after an error, so the command can be run again.
        Assert.NotNull(upload.SelectedFileProperty);
    }

    [Fact]
    public void GetFilesListsTheFilesOnTheSite()
    {
        // Written straight into the site folder, which the GET handler lists by name.
        File.WriteAllText(_Folder + "/site/a.txt", "a");
        File.WriteAllText(_Folder + "/site/b.txt", "b");
        _App.MainViewModel.GetFilesCommand.Execute(null);
        WaitFor(() => _App.MainViewModel.FilesProperty.Contains("a.txt") && _App.MainViewModel.FilesProperty.Contains("b.txt"));
    }
}
