/*
 * Connects to one Ralvirix device through a DeviceRegistration object and registers or removes a
 * shortcut on it. Editing the IP address, URL, user name or password sets the screen back to "Not
 * Connected" and turns off both actions, so the user has to query again. QueryDevice builds the
 * DeviceRegistration that InstallApplicationAsync and Uninstall then reuse. Its result turns on
 * CanDeploy or CanUninstall. Each action reports progress and errors only through StatusMessage
 * and by flipping those two flags.
 */
using Braravik.Client.DeploymentManager.Helper;
using Braravik.Ralvirix.RemoteDeployment;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Braravik.Client.DeploymentManager.ViewModels
{
    /// <summary>
    /// View model for one Ralvirix device screen: the technician queries the device first, and the
    /// query result decides whether install or uninstall is offered.
    /// </summary>
    public class RalvirixViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null until a query constructs it. A new query replaces it, and install and
        /// uninstall use whatever the last successful construction produced.
        /// </summary>
        private DeviceRegistration DeviceRegistration;
        /// <summary>
        /// Starting value of URL; only a user edit changes it.
        /// </summary>
        private const string ECCUrl = "https://login.deployment.example/Ralvirix/Login";
        private string _userName;
        private string _ipAddress = "";
        private string _url = ECCUrl;
        private string _password = "";
        private string _statusMessage = "Not Connected - Please Query the device first";
        /// <summary>
        /// Both actions start off and only a query result turns one of them on.
        /// </summary>
        private bool _canDeploy = false;
        private bool _canUninstall = false;
        /// <summary>
        /// Passed to the DeviceRegistration constructor; SSL is on by default.
        /// </summary>
        private bool _useSsl = true;
        private bool _isReadOnly = true;

        public RalvirixViewModel()
        {

            // Query, install and uninstall are wrapped as async lambdas, while help and back are
            // plain synchronous actions.
            InstallApplicationCommand = new RelayCommand(async () => await InstallApplicationAsync());
            QueryApplicationCommand = new RelayCommand(async () => await QueryDevice());
            UninstallApplicationCommand = new RelayCommand(async () => await Uninstall());
            HelpCommand = new RelayCommand(ShowHelp);
            BackCommand = new RelayCommand(NavigateBack);
        }

        public string IpAddress
        {
            get => _ipAddress;
            set
            {
                // Any change to the target or credentials makes the last query result stale, so
                // both actions are disabled.
                SetProperty(ref _ipAddress, value);

                StatusMessage = "Not Connected - Please Query the device first";
                CanDeploy = false;
                CanUninstall = false;
            }
        }

        public string URL
        {
            get => _url;
            set
            {
                SetProperty(ref _url, value);
                StatusMessage = "Not Connected - Please Query the device first";
                CanDeploy = false;
                CanUninstall = false;
            }
        }
        public string UserName
        {
            get => _userName;
            set
            {
                SetProperty(ref _userName, value);

                StatusMessage = "Not Connected - Please Query the device first";
                CanDeploy = false;
                CanUninstall = false;
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                SetProperty(ref _password, value);

                StatusMessage = "Not Connected - Please Query the device first";
                CanDeploy = false;
                CanUninstall = false;
            }
        }
        public bool UseSsl
        {
            get => _useSsl;
            set
            {
                // Notifies only on a real change. Unlike the connection fields, it leaves the
                // status and both flags untouched, even though QueryDevice passes it to
                // DeviceRegistration.
                if (_useSsl != value)
                {
                    _useSsl = value;
                    OnPropertyChanged();
                }
            }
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

        public ICommand InstallApplicationCommand { get; }
        public ICommand QueryApplicationCommand { get; }
        public ICommand UninstallApplicationCommand { get; }
        public ICommand HelpCommand { get; }
        public ICommand BackCommand { get; }
        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                // Assigns and notifies on every set, even when the value is unchanged.
                _isReadOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The property is expression-bodied, so each read returns a new RelayCommand. It only
        /// clears IsReadOnly, and nothing in this class sets it back to true.
        /// </summary>
        public ICommand EnableEditCommand => new RelayCommand(() =>
        {
            IsReadOnly = false;
        });

        /// <summary>
        /// Loads the bundled icon on every call. A missing resource throws FileNotFoundException,
        /// which QueryDevice catches and shows as the status text.
        /// </summary>
        private static string Base64Icon()
        {
            string base64String = ImageHelper.LoadImageBase64("MfpIcons/braravik-icon.png");
            return base64String;
        }

        protected async Task QueryDevice()
        {

            // This first check treats only null or empty as missing, so whitespace-only values
            // pass, and IpAddress is not checked yet.
            if (string.IsNullOrEmpty(URL) || string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(Password))
            {
                StatusMessage = "Please provide valid IP address, username, and password.";
                return;
            }
            try
            {
                // The registration is built before the device is contacted. If construction
                // throws, the previous DeviceRegistration stays in place and only the exception
                // text is shown.
                DeviceRegistration = new DeviceRegistration(Base64Icon(), URL, IpAddress, UseSsl, UserName, Password);
            }
            catch (Exception ex)
            {
                StatusMessage = ex.Message;
                return;
            }
            StatusMessage = "Querying the device...";

            // The second check uses whitespace rules and includes IpAddress. For example, an empty
            // IP address with URL, user and password filled in passes the first check, builds a
            // registration, and stops here with both actions off.
            if (string.IsNullOrWhiteSpace(IpAddress) || string.IsNullOrWhiteSpace(Password))
            {
                StatusMessage = "Please provide valid IP address, username, and password.";
                CanDeploy = false;
                CanUninstall = false;
                return;
            }

            try
            {
                // False means not registered, so deploy is offered; true offers uninstall. Neither
                // branch clears the other flag, which keeps its previous value.
                var result = DeviceRegistration.CheckDeviceRegistrationStatus();
                if (!result)
                {
                    StatusMessage = "Braravik Cloud Capture is not installed.";
                    CanDeploy = true;
                }
                else
                {
                    StatusMessage = "Braravik Cloud Capture is already installed.";
                    CanUninstall = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure during the check turns off both actions until the next query.
                StatusMessage = $"Error querying device: {ex.Message}";
                CanDeploy = false;
                CanUninstall = false;
            }

        }

        protected async Task Uninstall()
        {
            // This message is replaced at once if the input check below fails.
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
                // Uses the registration from the last query; the edited fields are not re-read
                // here.
                DeviceRegistration.DeregisterShortcut();

                StatusMessage = "Braravik Cloud Capture has been uninstalled successfully.";
                CanUninstall = false;
                CanDeploy = true;
            }
            catch (Exception ex)
            {
                // On failure uninstall stays enabled so it can be retried, and deploy stays off.
                StatusMessage = $"Failed to uninstall: {ex.Message}";
                CanDeploy = false;
                CanUninstall = true;
            }
        }

        /// <summary>
        /// Runs no input check of its own and relies on the DeviceRegistration built by the last
        /// query.
        /// </summary>
        private async Task InstallApplicationAsync()
        {
            StatusMessage = "Deploying application...";
            try
            {
                // RegisterShortcut runs before SetBrowserSetting. If the second call throws, the
                // first has already taken effect, but the flags are set as for a failed install:
                // deploy on, uninstall off.
                DeviceRegistration.RegisterShortcut();
                DeviceRegistration.SetBrowserSetting();

                StatusMessage = "Braravik Cloud Capture has been installed successfully.";
                CanUninstall = true;
                CanDeploy = false;
            }
            catch (Exception ex)
            {
                StatusMessage = $"Deployment error: {ex.Message}";
                CanUninstall = false;
                CanDeploy = true;
            }
        }

        private void ShowHelp()
        {
            // Static help text only; it tells the user to leave the Braravik URL unchanged.
            MessageBox.Show("Ralvirix MFP Deployment Help:\n\n" +
                         "1. Device Information:\n" +
                         "   • IP Address: Enter the IP address of your Ralvirix MFP device\n" +
                         "   • UserName/Password: Device login credentials\n\n\n" +
                         "2. Application Status:\n" +
                          "   • Click 'Query the Device' to Connect to the MFP\n" +
                          "   • Check the instalation status from 'Status Bar'\n\n\n" +
                         "3. Application Instalation/Uninstalation:\n" +
                         "   • After getting the application status you can install/uninstall the application\n\n" +
                         "   • If Braravik Cloud Capture is not installed Click 'Deploy the Application' to install it to the device\n\n" +
                         "   • If Braravik Cloud Capture is installed you can Click 'Uninstall the Application' to install it to the device\n\n" +
                         "   • Wait for the Instalation/Uninstalation to complete\n\n\n" +
                         "Status Bar: Shows current deployment status\n" +
                         "Braravik URL: Do not change it", "Ralvirix Deployment Help",
                         MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// If no window is active, nothing is closed, but the main window is still shown.
        /// </summary>
        private void NavigateBack()
        {

            // Close the current window
            var currentWindow = Application.Current.Windows
                .Cast<Window>()
                .FirstOrDefault(w => w.IsActive);

            currentWindow?.Close();

            // Show the home window
            Application.Current.MainWindow?.Show();
        }
    }
}
