/*
 * Loads file names from a web address into a collection a view can bind to: the command calls
 * GetFiles, which downloads text, then clears the collection on the root element's dispatcher and
 * refills it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace SimpleMVVMFileUpload
{
    /// <summary>View model of the page: the names of the files on the site and the command that loads them.</summary>
    public class MainViewModel
    {
        public MainViewModel()
        {
            // The predicate always returns true, so the command is always enabled.
            GetFilesCommand = new DelegateCommand(GetFiles, param => true);
        }

        public ICommand GetFilesCommand { get; set; }
        public ObservableCollection<string> FilesProperty { get; } = new ObservableCollection<string>();

        private async void GetFiles(object param)
        {
            string names = await FileUpload.Client.GetStringAsync(ADefUploadControlViewModel.GetWebserviceAddress());
            Application.Current.RootVisual.Dispatcher.BeginInvoke(() =>
            {
                FilesProperty.Clear();
                // Empty lines are dropped, so "a.txt\nb.txt\n" gives two names; a "\r" before each
                // "\n" would stay on the name.
                foreach (string name in names.Split('\n', StringSplitOptions.RemoveEmptyEntries))
                    FilesProperty.Add(name);
            });
        }
    }
}
