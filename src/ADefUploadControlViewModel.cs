/*
 * Uploads one selected file to a web handler and keeps bound views informed of its progress.
 * Executing the command sets Uploading, builds the handler URL from the host's source address and
 * starts a FileUpload with 4194304-sized chunks. Progress events update the percent text. The
 * status event clears Uploading, and on completion it also clears the selection and asks the main
 * view model to reload its file list. MainViewModell_VM is dereferenced on completion, so it needs
 * to be set before an upload finishes.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.IO;

namespace SimpleMVVMFileUpload
{
    public class ADefUploadControlViewModel : INotifyPropertyChanged
    {
        private FileInfo _SelectedFileProperty;
        private string _FileuploadPercentProperty;
        private MainViewModel _MainViewModell_VM;
        public Uri UploadUrl { get; set; }
        private bool _Uploading = false;
        private string _SelectedFileNameProperty = "File Name";

        public ADefUploadControlViewModel()
            : base()
        {
            // CanUploadFile reports false while Uploading is true, and it stays false until the
            // status handler resets the flag.
            UploadFileCommand = new DelegateCommand(UploadFile, CanUploadFile);
        }



        public ICommand UploadFileCommand { get; set; }
        public void UploadFile(object param)
        {
            // With no file selected nothing happens, and Uploading stays false.
            if (SelectedFileProperty != null)
            {
                Uploading = true;
                UploadFile();
            }
        }

        private bool CanUploadFile(object param)
        {
            return !Uploading;
        }


        public bool Uploading
        {
            get { return _Uploading; }
            set
            {
                // Returning on an equal value keeps PropertyChanged from firing when nothing
                // changed.
                if (Uploading ==
                value)
                    return;
                _Uploading = value;
                NotifyPropertyChanged("Uploading");
            }
        }

        public FileInfo SelectedFileProperty
        {
            get
            {
                return this._SelectedFileProperty;
            }
            set
            {
                if (this.SelectedFileProperty != value)
                {
                    this._SelectedFileProperty = value;
                    this.NotifyPropertyChanged("SelectedFileProperty");
                }
            }
        }
        public string SelectedFileNameProperty
        {
            get
            {
                return this._SelectedFileNameProperty;
            }
            set
            {
                if (this.SelectedFileNameProperty != value)
                {
                    this._SelectedFileNameProperty = value;
                    this.NotifyPropertyChanged("SelectedFileNameProperty");
                }
            }
        }
        public string FileuploadPercentProperty
        {
            get
            {
                // The stored text is read back with a percent sign, so "42" reads as "42 %".
                // Before any progress arrives, the null field formats as " %".
                return string.Format("{0} %", _FileuploadPercentProperty);
            }
            set
            {
                // Unlike the other setters, this one raises the change on every assignment, even
                // for an equal value.
                _FileuploadPercentProperty = value;
                this.NotifyPropertyChanged("FileuploadPercentProperty");
            }
        }

        public MainViewModel MainViewModell_VM
        {
            get
            {
                return this._MainViewModell_VM;
            }
            set
            {
                if (this.MainViewModell_VM != value)
                {
                    this._MainViewModell_VM = value;
                    this.NotifyPropertyChanged("MainViewModell_VM");
                }
            }
        }

        private void UploadFile()
        {
            if (this.SelectedFileProperty != null)
            {
                // UploadUrl is rebuilt on each upload, which overwrites any value assigned through
                // its public setter.
                UploadUrl = new Uri(GetWebserviceAddress(), UriKind.Absolute);

                FileUpload upload = new FileUpload(Application.Current.RootVisual.Dispatcher, UploadUrl, SelectedFileProperty);
                // 4194304 is 4 × 1024 × 1024.
                upload.ChunkSize = 4194304L;
                upload.StatusChanged += upload_StatusChanged;
                upload.UploadProgressChanged += upload_UploadProgressChanged;
                upload.Upload();
            }

        }


        void upload_UploadProgressChanged(object sender, UploadProgressChangedEventArgs args)
        {
            FileuploadPercentProperty = args.ProgressPercentage.ToString();
        }

        void upload_StatusChanged(object sender, EventArgs e)
        {
            FileUpload upload = sender as FileUpload;
            // Any status other than Complete also clears Uploading but keeps the selected file, so
            // the same file can be sent again.
            if (upload.Status == FileUploadStatus.Complete)
            {
                SelectedFileProperty = null;
                Uploading = false;
                // Executing the main view model's GetFilesCommand with a null parameter refreshes
                // the file list after a successful upload.
                MainViewModell_VM.GetFilesCommand.Execute(null);
            }
            else
                Uploading = false;
        }

        internal static string GetWebserviceAddress()
        {
            var urlAdditionThatIsRemoved = "/ClientBin/SimpleMVVMFileUpload.xap";
            string webServiceAddress = Application.Current.Host.Source.AbsoluteUri.Replace(urlAdditionThatIsRemoved, "");
            return string.Format("{0}/{1}", webServiceAddress, "WebService/FileUpload.ashx");
        }



        // Declare the event.  When components subscribe to this event, then any
        // component that throws this event gets to alert that subscriber that
        // a PropertyChange has occured.
        public event PropertyChangedEventHandler PropertyChanged;
        // Create the NotifyPropertyChanged method to raise the event
        private void NotifyPropertyChanged(String info)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
