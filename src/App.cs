using System.Windows;

namespace SimpleMVVMFileUpload
{
    /// <summary>The application that the host creates: makes the two view models and joins them.</summary>
    public class App : Application
    {
        public App()
        {
            UploadControlViewModel = new ADefUploadControlViewModel { MainViewModell_VM = MainViewModel };
        }

        public MainViewModel MainViewModel { get; } = new MainViewModel();
        public ADefUploadControlViewModel UploadControlViewModel { get; }
    }
}
