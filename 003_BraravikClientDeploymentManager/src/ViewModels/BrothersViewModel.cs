using Braravik.Brother.RemoteDeployment;
using Braravik.Client.DeploymentManager.Models;
using Braravik.Client.DeploymentManager.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// View model for the device deployment page, covering single-device actions bound to IpAddress
    /// and Password and batch actions over the BrotherClients rows. Every action calls
    /// InitializeAsync on the shared library before contacting a device.
    /// </summary>
    public class BrothersViewModel : BaseViewModel
    {
        private readonly BrotherLibrary _brotherLibrary;
        private static readonly string ECCUrl = "https://login.scanportal.example/Brother/Start";
        private bool _isProcessing;
        private string _currentOperation;
        private string _importError;
        /// <summary>
        /// Replaced at the start of every batch, so CancelCommand only reaches the batch started
        /// most recently.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isBatchMode;

        public bool IsProcessing
        {
            get => _isProcessing;
            set => SetProperty(ref _isProcessing, value);
        }

        public string CurrentOperation
        {
            get => _currentOperation;
            set => SetProperty(ref _currentOperation, value);
        }

        public string ImportError
        {
            get => _importError;
            set => SetProperty(ref _importError, value);
        }

        /// <summary>
        /// A new command object is built on each read, but it reads _cts when it runs, so it always
        /// cancels the current batch. Before any batch has started, _cts is null and only the text
        /// changes. Cancellation is checked between devices, so the device in progress still
        /// finishes.
        /// </summary>
        public ICommand CancelCommand => new RelayCommand(() =>
        {
            CurrentOperation = "Canceling ...";
            _cts?.Cancel();
        });

        public bool IsBatchMode
        {
            get => _isBatchMode;
            set
            {
                _isBatchMode = value;
                OnPropertyChanged(nameof(IsBatchMode));
            }
        }

        private string _ipAddress = "";
        private string _url = ECCUrl;
        private string _password = "";
        private string _statusMessage = "Not Connected - Please Query the device first";
        private bool _canDeploy = false;
        private bool _canUninstall = false;
        private bool _canInstallCert = false;
        /// <summary>
        /// Defaults to a "Cert" folder beside the executable. The certificate actions need at least
        /// one .cer file directly inside it.
        /// </summary>
        private string _certPath = Path.Combine(AppContext.BaseDirectory, "Cert");
        /// <summary>
        /// Batch commands walk this collection in order. Editing it while a batch runs would
        /// invalidate the foreach enumerator.
        /// </summary>
        public ObservableCollection<BrotherClientDetails> BrotherClients { get; set; } = new();

        /// <summary>
        /// One row in the batch grid. BatchQuery sets QueryStatus, and the install, uninstall and
        /// certificate batches read it to decide which devices to touch.
        /// </summary>
        public class BrotherClientDetails : BaseViewModel
        {
            private string _ipAddress;
            private string _password;
            private Status _queryStatus;
            private Status _installStatus;
            private Status _certStatus;
            private string _statusMessage;

            public string IpAddress
            {
                get => _ipAddress;
                set => SetProperty(ref _ipAddress, value);
            }

            public string Password
            {
                get => _password;
                set => SetProperty(ref _password, value);
            }

            public Status QueryStatus
            {
                get => _queryStatus;
                set => SetProperty(ref _queryStatus, value);
            }

            public Status InstallStatus
            {
                get => _installStatus;
                set => SetProperty(ref _installStatus, value);
            }

            public Status CertStatus
            {
                get => _certStatus;
                set => SetProperty(ref _certStatus, value);
            }

            public string StatusMessage
            {
                get => _statusMessage;
                set => SetProperty(ref _statusMessage, value);
            }
        }

        public string IpAddress
        {
            get => _ipAddress;
            set => SetProperty(ref _ipAddress, value);
        }
        public string CertPath
        {
            get => _certPath;
            set => SetProperty(ref _certPath, value);
        }
        public string URL
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set => SetProperty(ref _statusMessage, value);
        }

        public bool CanDeploy
        {
            get => _canDeploy;
            set => SetProperty(ref _canDeploy, value);
        }

        public bool CanUninstall
        {
            get => _canUninstall;
            set => SetProperty(ref _canUninstall, value);
        }

        public bool CanInstallCert
        {
            get => _canInstallCert;
            set => SetProperty(ref _canInstallCert, value);
        }

        public ICommand InstallApplicationCommand { get; }
        public ICommand QueryApplicationCommand { get; }
        public ICommand UninstallApplicationCommand { get; }
        public ICommand InstallCertificateCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand BackCommand { get; }
        public ICommand BatchQueryCommand { get; }
        public ICommand BatchDeployCommand { get; }
        public ICommand BatchUninstallCommand { get; }
        public ICommand BatchCertCommand { get; }

        public BrothersViewModel()
        {
            // Action lambdas that await become async void. An exception escaping these methods is
            // not observed by the command and goes to the dispatcher.
            InstallApplicationCommand = new RelayCommand(async () => await InstallApplicationAsync());
            QueryApplicationCommand = new RelayCommand(async () => await QueryDevice());
            UninstallApplicationCommand = new RelayCommand(async () => await Uninstall());
            InstallCertificateCommand = new RelayCommand(async () => await InstallCert());
            BatchQueryCommand = new RelayCommand(async () => await BatchQuery());
            BatchDeployCommand = new RelayCommand(async () => await BatchInstall());
            BatchUninstallCommand = new RelayCommand(async () => await BatchUninstall());
            BatchCertCommand = new RelayCommand(async () => await BatchInstallCert());
            HelpCommand = new RelayCommand(ShowHelp);
            BackCommand = new RelayCommand(NavigateBack);
            // One library instance is shared by all single and batch operations.
            _brotherLibrary = new BrotherLibrary(false);
        }

        private bool _isReadOnly = true;
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }
        public ICommand EnableEditCommand => new RelayCommand(() => { IsReadOnly = false; });
        public ICommand BrowseFolder => new RelayCommand(() =>
        {
            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select a folder",
                ShowNewFolderButton = true
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CertPath = dlg.SelectedPath;
            }
        });

        /// <summary>
        /// Per-device problems are written to that row and the loop moves on. Only cancellation
        /// ends the batch early, and IsProcessing is cleared in every case.
        /// </summary>
        public async Task BatchQuery()
        {
            _cts = new CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Querying devices...";

            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();
                    device.StatusMessage = "Querying the device...";

                    // Empty credentials are caught before the library is initialised, so no device
                    // is contacted for such a row.
                    if (string.IsNullOrWhiteSpace(device.IpAddress) || string.IsNullOrWhiteSpace(device.Password))
                    {
                        device.StatusMessage = "Please provide valid IP address, and password.";
                        device.QueryStatus = Status.Failed;
                        continue;
                    }
                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.QueryStatus = Status.Failed;
                        continue;
                    }

                    try
                    {
                        bool result = await _brotherLibrary.CheckECCExist(device.IpAddress, device.Password);
                        if (!result)
                        {
                            device.QueryStatus = Status.NotInstalled;
                        }
                        else
                        {
                            device.StatusMessage = "Braravik Cloud Capture is already installed.";
                            device.QueryStatus = Status.Installed;
                            // InstallStatus is also set so the grid shows the app as installed
                            // without a separate install run.
                            device.InstallStatus = Status.Installed;
                        }
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = $"Error querying device: {ex.Message}";
                        device.QueryStatus = Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// If initialisation fails, the method returns before validation and leaves the Can* flags
        /// unchanged.
        /// </summary>
        protected async Task QueryDevice()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                return;
            }

            StatusMessage = "Querying the device...";

            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, and password.";
                CanDeploy = false;
                CanUninstall = false;
                CanInstallCert = false;
                return;
            }

            try
            {
                bool result = await _brotherLibrary.CheckECCExist(IpAddress, Password);
                if (!result)
                {
                    StatusMessage = $"Braravik Cloud Capture is not installed.";
                    CanDeploy = true;
                }
                else
                {
                    StatusMessage = $"Braravik Cloud Capture is already installed.";
                    CanUninstall = true;
                }
                
                // A certificate may be installed whether or not the app was found, as long as the
                // query itself succeeded.
                CanInstallCert = true;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Error querying device: {ex.Message}";
                CanDeploy = false;
                CanUninstall = false;
                CanInstallCert = false;
            }
        }

        /// <summary>
        /// Rows whose query was never run, failed, or found no app are skipped without contacting
        /// the device.
        /// </summary>
        public async Task BatchUninstall()
        {
            _cts = new CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Uninstalling...";

            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();

                    device.StatusMessage = "Uninstalling the application...";

                    if (device.QueryStatus == Status.Unknown)
                    {
                        device.StatusMessage = "Failed to uninstall, Need to query the device first.";
                        device.InstallStatus = Status.Failed;
                        continue;
                    }
                    else if (device.QueryStatus == Status.Failed || device.QueryStatus == Status.NotInstalled)
                    {
                        device.StatusMessage = "Failed to uninstall, Need to query the device first.";
                        continue;
                    }

                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.InstallStatus = Status.Failed;
                        continue;
                    }

                    // Credentials are checked after initialisation, unlike in BatchQuery.
                    if (string.IsNullOrWhiteSpace(device.IpAddress) || string.IsNullOrWhiteSpace(device.Password))
                    {
                        device.StatusMessage = "Please provide valid IP address, username, and password.";
                        device.InstallStatus = Status.Failed;
                        continue;
                    }

                    try
                    {
                        await _brotherLibrary.Deregister(device.IpAddress, device.Password);
                        
                        device.StatusMessage = $"Braravik Cloud Capture has been uninstalled successfully.";
                        // QueryStatus stays Installed, so BatchInstall keeps skipping this device
                        // until it is queried again.
                        device.InstallStatus = Status.NotInstalled;
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = $"Failed to uninstall: {ex.Message}";
                        device.InstallStatus = Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// On success the buttons swap to allow a fresh install. On failure CanUninstall stays true
        /// so the user can retry.
        /// </summary>
        protected async Task Uninstall()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                return;
            }

            StatusMessage = "Uninstalling the application...";

            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, username, and password.";
                CanDeploy = false;
                CanUninstall = false;
                return;
            }

            try
            {
                await _brotherLibrary.Deregister(IpAddress, Password);
                
                StatusMessage = $"Braravik Cloud Capture has been uninstalled successfully.";
                CanUninstall = false;
                CanDeploy = true;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Failed to uninstall: {ex.Message}";
                CanDeploy = false;
                CanUninstall = true;
            }
        }

        /// <summary>
        /// Returns false for a blank or missing folder. Only the folder itself is searched, not
        /// subfolders, and any one .cer file is enough.
        /// </summary>
        private static bool ContainsCerFile(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath)) return false;
            if (!Directory.Exists(folderPath)) return false;

            return Directory.EnumerateFiles(folderPath, "*.cer", SearchOption.TopDirectoryOnly).Any();
        }

        /// <summary>
        /// Needs a successful query that found the app installed. The same folder is used for every
        /// device.
        /// </summary>
        public async Task BatchInstallCert()
        {
            _cts = new CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Installing Certificates...";

            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();

                    device.StatusMessage = "Installing SSL certificate...";

                    if (device.QueryStatus == Status.Unknown)
                    {
                        device.StatusMessage = "Failed to Install Certificate, Need to query the device first.";
                        device.CertStatus = Status.Failed;
                        continue;
                    }
                    else if (device.QueryStatus == Status.Failed || device.QueryStatus == Status.NotInstalled)
                    {
                        device.StatusMessage = "Failed to Install Certificate, The application is not installed.";
                        device.CertStatus = Status.Failed;
                        continue;
                    }                               

                    try
                    {
                        // _certPath backs CertPath, so this checks the same folder that is passed
                        // to Register below.
                        if (!ContainsCerFile(_certPath))
                        {
                            throw new InvalidOperationException("No .cer file found in cert folder.");
                        }

                        // Register always receives the ECCUrl constant, so edits to the URL
                        // property do not reach the device.
                        await _brotherLibrary.Register(device.IpAddress, device.Password, ECCUrl, CertPath);
                        device.StatusMessage = $"SSL Certificate has been installed successfully.";
                        device.CertStatus = Status.Installed;
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = "Installer error: " + ex.Message;
                        device.CertStatus = Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }         
        }

        private async Task InstallCert()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
            }

            StatusMessage = "Installing SSL certificate...";

            try
            {
                if (!ContainsCerFile(_certPath))
                {
                    throw new InvalidOperationException("No .cer file found in cert folder.");
                }

                await _brotherLibrary.Register(IpAddress, Password, ECCUrl, CertPath);
                StatusMessage = "SSL Certificate has been installed successfully.";
            }
            catch (Exception ex)
            {
                StatusMessage = "Installer error: " + ex.Message;
            }
        }

        /// <summary>
        /// Only rows whose query succeeded and found no app reach the register call. Unqueried,
        /// failed and already-installed rows are marked Failed.
        /// </summary>
        public async Task BatchInstall()
        {
            _cts = new CancellationTokenSource();
            IsProcessing = true;
            CurrentOperation = "Deploying application...";

            try
            {
                foreach (var device in BrotherClients)
                {
                    _cts.Token.ThrowIfCancellationRequested();

                    device.StatusMessage = "Deploying application...";

                    if (device.QueryStatus == Status.Unknown)
                    {
                        device.StatusMessage = "Failed to install, Need to query the device first.";
                        device.InstallStatus = Status.Failed;
                        continue;
                    }
                    else if (device.QueryStatus == Status.Failed || device.QueryStatus == Status.Installed)
                    {
                        device.StatusMessage = "Failed to install, Need to query the device first.";
                        device.InstallStatus = Status.Failed;
                        continue;
                    }

                    try
                    {
                        await _brotherLibrary.InitializeAsync();
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = ex.Message;
                        device.InstallStatus = Status.Failed;
                    }

                    try
                    {
                        // The certificate folder argument is left empty here; certificates go
                        // through the separate certificate commands.
                        await _brotherLibrary.Register(device.IpAddress, device.Password, ECCUrl, string.Empty);
                        device.StatusMessage = $"Braravik Cloud Capture has been installed successfully.";
                        device.InstallStatus = Status.Installed;
                    }
                    catch (Exception ex)
                    {
                        device.StatusMessage = "Deployment error: " + ex.Message;
                        device.InstallStatus = Status.Failed;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                CurrentOperation = "Operation cancelled.";
            }
            finally
            {
                IsProcessing = false;
            }
        }

        /// <summary>
        /// On failure CanDeploy stays true so the user can retry the install.
        /// </summary>
        private async Task InstallApplicationAsync()
        {
            try
            {
                await _brotherLibrary.InitializeAsync();
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
            }

            StatusMessage = "Deploying application...";

            try
            {
                await _brotherLibrary.Register(IpAddress, Password, ECCUrl, string.Empty);
                StatusMessage = $"Braravik Cloud Capture has been installed successfully.";
                CanUninstall = true;
                CanDeploy = false;
            }
            catch (Exception ex)
            {
                StatusMessage = "Deployment error: " + ex.Message;
                CanUninstall = false;
                CanDeploy = true;
            }
        }
        public string NewIp { get; set; }
        public string NewPassword { get; set; }
        /// <summary>
        /// Unlike the CSV import, this accepts IPv6 addresses, does not reject an IP already in the
        /// list, and rejects only an empty password, not a whitespace one.
        /// </summary>
        public ICommand AddDeviceCommand => new RelayCommand(() =>
        {
            ImportError = string.Empty;
            if (string.IsNullOrWhiteSpace(NewIp) || string.IsNullOrEmpty(NewPassword))
            {
                ImportError = $"Enter valid IP Address and Password";
                return;
            }

            // Validate IP address format
            if (!IPAddress.TryParse(NewIp, out _))
            {
                ImportError = $"Invalid IP address format";
                return;
            }

            BrotherClients.Add(new BrotherClientDetails
            {
                IpAddress = NewIp,
                Password = NewPassword
            });

            // Clear input fields
            NewIp = "";
            NewPassword = "";
            OnPropertyChanged(nameof(NewIp));
            OnPropertyChanged(nameof(NewPassword));
        });
        /// <summary>
        /// Clears the device list and the input fields; ImportError is reset as well.
        /// </summary>
        public ICommand RemoveAllCommand => new RelayCommand(() =>
        {
            ImportError = "";
            BrotherClients.Clear();
            NewIp = "";
            NewPassword = "";
            OnPropertyChanged(nameof(NewIp));
            OnPropertyChanged(nameof(NewPassword));
        });
        public ICommand ImportFromCsvCommand => new RelayCommand(() =>
        {
            ImportError = "";

            var dialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv",
                Title = "Select CSV file"
            };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ImportFromCsv(dialog.FileName);
            }
        });
        /// <summary>
        /// Each line is expected as "ip,password". Blank lines and the header line are dropped
        /// without being counted, so the imported and skipped counts can total less than the number
        /// of lines.
        /// </summary>
        public void ImportFromCsv(string filePath)
        {
            if (!File.Exists(filePath))
            {
                ImportError = "File not found.";
                return;
            }

            try
            {
                string[] lines = File.ReadAllLines(filePath);
                // An empty file returns here, before lines[0] is read.
                if (lines.Length == 0) { ImportError = "CSV file is empty."; return; }

                int importedCount = 0;
                int skippedCount = 0;

                // The first line is treated as a header if it contains "ip" in any case.
                // "IP,Password" is skipped, and so is a first data row whose password contains
                // "ip".
                int startLine = lines[0].ToLower().Contains("ip") ? 1 : 0;

                for (int i = startLine; i < lines.Length; i++)
                {
                    string line = lines[i]?.Trim();
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    var parts = line.Split(new[] { ',' });
                    if (parts.Length < 2) { skippedCount++; continue; }

                    string ip = Clean(parts[0]);
                    string password = Clean(parts[1]);

                    // Only IPv4 addresses are accepted here; IPv6 rows are counted as skipped.
                    if (!IPAddress.TryParse(ip, out IPAddress address) || address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                    { skippedCount++; continue; }

                    if (string.IsNullOrWhiteSpace(password))
                    { skippedCount++; continue; }

                    // Duplicates are found by exact string match against all rows, including rows
                    // added earlier from the same file.
                    if (BrotherClients.Any(x => x.IpAddress == ip))
                    { skippedCount++; continue; }

                    BrotherClients.Add(new BrotherClientDetails
                    {
                        IpAddress = ip,
                        Password = password
                    });
                    importedCount++;
                }

                ImportError = $"{importedCount} imported, {skippedCount} skipped.";
            }
            catch (Exception ex)
            {
                ImportError = "Import failed: " + ex.Message;
            }
        }
        /// <summary>
        /// Removes every single and double quote, not only the ones at the ends. For example, "p'w"
        /// becomes pw, so passwords that contain quotes are changed.
        /// </summary>
        private string Clean(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return string.Empty;

            return input.Trim()
                        .Replace("\"", "")  // remove " 
                        .Replace("'", "");    // remove '
        }
        /// <summary>
        /// The command parameter is the row to remove; any other parameter type is ignored.
        /// </summary>
        public ICommand RemoveDeviceCommand => new RelayCommand(device =>
        {
            if (device is BrotherClientDetails detail)
            {
                BrotherClients.Remove(detail);
            }
        });
        private void ShowHelp()
        {
            MessageBox.Show(
                "Brothers MFP Deployment Help:\n\n" +
                "1. Device Information:\n" +
                "   • IP Address: Enter the IP address of your Brother MFP device\n" +
                "   • Password: Device login credentials\n\n" +
                "\n2. Application Status:\n" +
                "   • Click 'Query the Device' to Connect to the MFP\n" +
                "   • Check the instalation status from 'Status Bar'\n\n" +
                "\n3. Application Instalation/Uninstalation:\n" +
                "   • After getting the application status you can install/uninstall the application\n" +
                "\n   • If Braravik Cloud Capture is not installed Click 'Deploy the Application' to install it to the device\n" +
                "\n   • If Braravik Cloud Capture is installed you can Click 'Uninstall the Application' to install it to the device\n" +
                "\n   • Wait for the Instalation/Uninstalation to complete\n" +
                "\n\nStatus Bar: Shows current deployment status\n" +
                "Braravik URL: Do not change it",
                "Brother Deployment Help",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        /// <summary>
        /// Closes whichever window is active and then shows the main window again.
        /// </summary>
        private void NavigateBack()
        {
            var window = Application.Current.Windows
                .Cast<Window>()
                .FirstOrDefault(w => w.IsActive);
            window?.Close();
            Application.Current.MainWindow?.Show(); // show your main window again if hidden
        }
    }
}
