// Stand-in for the web site with its upload handler, and for the browser's plug-in with the page, which do not run here.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using SimpleMVVMFileUpload;

/// <summary>Starts the site, then does what the page does.</summary>
public static class Program
{
    public static void Main(string[] args)
    {
        WebApplication site = StartSite(args[0], args[1]);
        var app = new App();
        app.Host.Source = new Uri(site.Urls.First() + "/ClientBin/SimpleMVVMFileUpload.xap");
        MainViewModel main = app.MainViewModel;
        ADefUploadControlViewModel upload = app.UploadControlViewModel;
        main.FilesProperty.CollectionChanged += (s, e) => Console.WriteLine("FilesProperty: " + string.Join(", ", main.FilesProperty));
        upload.PropertyChanged += (s, e) => Console.WriteLine("{0}: {1}", e.PropertyName, upload.GetType().GetProperty(e.PropertyName).GetValue(upload));
        main.GetFilesCommand.Execute(null);
        foreach (string file in args.Skip(2))
        {
            upload.SelectedFileNameProperty = Path.GetFileName(file);
            upload.SelectedFileProperty = new FileInfo(file);
            if (upload.UploadFileCommand.CanExecute(null))
                upload.UploadFileCommand.Execute(null);
            for (int i = 0; i < 600 && (upload.Uploading || !main.FilesProperty.Contains(upload.SelectedFileNameProperty)); i++)
                Thread.Sleep(100);
        }
        site.StopAsync().Wait();
    }

    public static WebApplication StartSite(string url, string folder)
    {
        Directory.CreateDirectory(folder);
        WebApplication site = WebApplication.Create();
        site.Urls.Add(url);
        site.MapGet("/WebService/FileUpload.ashx", () => string.Join("\n", Directory.GetFiles(folder).Select(Path.GetFileName)));
        site.MapPost("/WebService/FileUpload.ashx", async (HttpRequest request, string filename, long startByte) =>
        {
            using (var stream = new FileStream(Path.Combine(folder, Path.GetFileName(filename)), startByte == 0 ? FileMode.Create : FileMode.Append))
                await request.Body.CopyToAsync(stream);
        });
        site.StartAsync().Wait();
        return site;
    }
}
