using System;
using System.Collections.ObjectModel;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Valvavel.Bootstrapper.Engine;
using Valvavel.Bootstrapper.UI.Common;
using Valvavel.Bootstrapper.UI.Common.BaseClasses;

namespace Valvavel.Bootstrapper.UI.Tallatix.Pages
{
    /// <summary>
    /// Represents a database server.
    /// </summary>
    public class SqlDatabase
    {
        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName {get; set;}

        /// <summary>
        /// Gets or sets the name of the database server.
        /// </summary>
        public string DatabaseServer {get; set;}

        /// <summary>
        /// Gets or sets the name of the server on which the database is located. 
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the database instance.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Gets or sets whether the database is located on the local server.
        /// </summary>
        public bool IsLocal { get; set; }

        /// <summary>
        /// Gets or sets whether the database instance exists.
        /// </summary>
        public bool Exists { get; set; }

        /// <summary>
        /// Gets or sets whether the database exists.
        /// </summary>
        public bool HasDatabase { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDatabase"/> class.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="exists">if set to true instance exists.</param>
        /// <param name="hasDatabase">if set to true database exists.</param>
        public SqlDatabase(string instanceName, bool exists, bool hasDatabase) : this("(local)", instanceName, exists, hasDatabase)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlDatabase"/> class.
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="exists">if set to true instance exists.</param>
        /// <param name="hasDatabase">if set to true database exists.</param>
        public SqlDatabase(string serverName, string instanceName, bool exists, bool hasDatabase)
        {
            // "(local)" is swapped for the machine name so that DatabaseServer is a host name that
            // SQL Server can resolve. DisplayName keeps the text as given. For example, with a
            // machine named BUILD01 and instance SQLEXPRESS, DisplayName is "(local)\SQLEXPRESS"
            // and DatabaseServer is "BUILD01\SQLEXPRESS".
            if (string.Compare(serverName,"(local)", StringComparison.OrdinalIgnoreCase) == 0)
            {
                ServerName = Environment.MachineName;
            }
            else
            {
                ServerName = serverName;
            }
            InstanceName = instanceName;
            // DisplayName uses the raw serverName argument, not the resolved ServerName, so a
            // local entry still shows "(local)" in the combo box.
            DisplayName = serverName + @"\" + InstanceName;
            DatabaseServer = ServerName + @"\" + InstanceName;
            Exists = exists;
            IsLocal = false;
            // An entry counts as local when the server is written as "(local)" or matches the
            // machine name, ignoring case. An IP address or "localhost" for this machine is not
            // recognized and counts as remote.
            if(string.Compare(serverName,"(local)", StringComparison.OrdinalIgnoreCase) == 0 ||
               string.Compare(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                IsLocal = true;
            }
            HasDatabase = hasDatabase;
        }
    }
    /// <summary>
    /// Interaction logic for the page with an input box for the name of the database instance.
    /// </summary>
    public partial class DatabaseSelectionPage : PageBase
    {
        private bool _isCredentialsEnabled;
        private string _instanceName;
        private string _userName;
        private bool _isConnectionTested;
        private SqlDatabase selectedDatabase;
        private readonly BundleTag _bundleTag;
        private readonly InstallationBehavior _installationBehavior;
        private bool _connectionTestSucceded;

        /// <summary>
        /// This collection is replaced as a whole, never edited in place. The setter raises the
        /// change notification so the bound ComboBox picks up the new list.
        /// </summary>
        private ObservableCollection<SqlDatabase> _serverNameCollection = new ObservableCollection<SqlDatabase>();
        /// <summary>
        /// Gets or sets the database server name collection.
        /// </summary>
        public ObservableCollection<SqlDatabase> ServerNameCollection
        {
            get { return _serverNameCollection; }
            set
            {
                _serverNameCollection = value;
                OnPropertyChanged("ServerNameCollection");
            }
        }

        /// <summary>
        /// Gets a value indicating whether the user can set user and password.
        /// </summary>
        public bool IsCredentialsEnabled
        {
            get { return _isCredentialsEnabled; }
            set
            {
                _isCredentialsEnabled = value;
                OnPropertyChanged("IsCredentialsEnabled");
            }
        }

        /// <summary>
        /// Gets or sets the name of the database instance.
        /// </summary>
        public string InstanceName
        {
            get
            {
                return _instanceName;
            }
            set
            {
                _instanceName = value;
                OnPropertyChanged("InstanceName");
            }
        }

        /// <summary>
        /// Gets or sets the name of the user for the server authentication.
        /// </summary>
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Gets or sets whether the connection to the server was tested.
        /// </summary>
        public bool IsConnectionTested
        {
            get
            {
                return _isConnectionTested;
            }
            set
            {
                _isConnectionTested = value;
                OnPropertyChanged("IsConnectionTested");
            }
        }

        /// <summary>
        /// Gets or sets the selected database.
        /// </summary>
        public SqlDatabase SelectedDatabase
        {
            get { return selectedDatabase; }
            set
            {
                selectedDatabase = value;
                OnPropertyChanged("SelectedDatabase");
            }
        }

        /// <summary>
        /// Gets or sets the name of the database server.
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// Gets or sets the name of the computer which runs the installation.
        /// </summary>
        public string ComputerName { get; set; }
        /// <summary>
        /// Gets or sets the password for server authentication.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseSelectionPage" /> class.
        /// </summary>
        /// <param name="viewModel">The control object.</param>
        /// <param name="installationModel">The information model.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="bundleTag">The bundle tag.</param>
        /// <param name="installationBehavior">Indicates whether the product is installed for the first time.</param>
        public DatabaseSelectionPage(ViewModel viewModel, InstallationModel installationModel, Settings settings,
                                                BundleTag bundleTag, InstallationBehavior installationBehavior)
                                                : base(viewModel, installationModel, settings)
        {
            InitializeComponent();
            _bundleTag = bundleTag;
            _installationBehavior = installationBehavior;
            OptionsButtonVisible = Visibility.Hidden;
            OptionsButtonEnabled = false;

            // Professional bundles only offer the instances found locally, because the network
            // scan button is hidden.
            if (_bundleTag == BundleTag.Professional)
            {
                DatabaseScanner.Visibility = Visibility.Hidden;
            }

            // A missing setting variable may surface here as a NullReferenceException. It is
            // logged and the page still builds, which leaves InstanceName, UserName and ServerName
            // null.
            try
            {
                InstanceName = Settings.GetVariable(HelperClass.GetEnumValue(Variable.DatabaseInstanceName)) as string;
                UserName = Settings.GetVariable(HelperClass.GetEnumValue(Variable.DatabaseUserName)) as string;
                ServerName = Settings.GetVariable(HelperClass.GetEnumValue(Variable.DatabaseServerName)) as string;
                // ComputerName starts out equal to the stored server name. Nothing else on this
                // page changes it.
                ComputerName = ServerName;
            }
            catch (NullReferenceException ex)
            {
                InstallationEngine.Log(LogLevel.Standard, "NullReferenceException in DatabaseSelectionPage.ctor: " + ex.Message + ", " + ex.TargetSite);
            }
            Loaded += DatabaseSelectionPageLoaded;
            IsVisibleChanged += DatabasePageIsVisibleChanged;
            ServerAuthenticationServerButton.Checked += ServerAuthenticationServerButtonChecked;
            ServerAuthenticationWindowsButton.Checked += ServerAuthenticationWindowsButtonChecked;
            DatabaseDefaultRadioButton.Checked += DatabaseDefaultRadioButtonChecked;
            UserNameTextBox.TextChanged += UserNameTextBoxTextChanged;
            PasswordTextBox.PasswordChanged += PasswordTextBoxPasswordChanged;
            // The hyperlink replacement returns the TextBlock, which is assigned back to the
            // field.
            InstallationHintsBlock = HelperClass.ReplaceHyperlinks(InstallationHintsBlock, StringResource["InstallationsHinweise"], Settings, StringResource, HelperClass.HyperlinkRequestNavigate, -1);
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(StateMachine stateMachine)
        {
            if (stateMachine != null)
            {
                if (stateMachine.HasPreviousPage(this))
                {
                    LeftButtonVisible = Visibility.Visible;
                    LeftButtonEnabled = true;
                    LeftButtonText = StringResource["Back"];
                    LeftButtonCommand = ViewModel.PreviousCommand;
                }
                else
                {
                    LeftButtonVisible = Visibility.Hidden;
                    LeftButtonEnabled = false;
                }
                if (stateMachine.HasNextPage(this))
                {
                    RightButtonVisible = Visibility.Visible;
                    // The right button always starts disabled. Only a successful Validate through
                    // OnValidationSuccess turns it on.
                    RightButtonEnabled = false;
                    RightButtonText = StringResource["Continue"];
                    RightButtonCommand = ViewModel.NextCommand;
                }
                else
                {
                    RightButtonVisible = Visibility.Visible;
                    RightButtonEnabled = false;
                    RightButtonText = StringResource["Install"];
                    RightButtonCommand = ViewModel.InstallCommand;
                }
            }
        }
        /// <summary>
        /// Determines whether this <see cref="DatabaseSelectionPage"/> is relevant.
        /// According to the bundle tag and the installation behavior it will hidden.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public override bool HasToBeShown(Settings settings)
        {
            // The page is skipped when selection is turned off in configuration, for Express
            // bundles, and for update, instance-install and installation-level-change runs. So
            // only a fresh full install sees it.
            if (!Common.ConfigurationManager.BootstrapperConfiguration.Instance.DatabaseSelectionEnabled ||
                _bundleTag == BundleTag.Express ||
                _installationBehavior == InstallationBehavior.Update ||
                _installationBehavior == InstallationBehavior.InstallInstance ||
                _installationBehavior == InstallationBehavior.InstallationLevelChange)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Sets the action specific text.
        /// </summary>
        /// <param name="action">The action.</param>
        public override void SetActionSpecificText(LaunchAction action)
        {
        }

        /// <summary>
        /// Checks whether the user input is ok.
        /// </summary>
        public override bool Validate()
        {
            var result = true;
            InstallationEngine.Log(LogLevel.Standard, "Entering the Validate method");
            // Credentials are only required when both advanced mode and server sign-in are
            // selected. Empty user name or empty password fails the check.
            if(DatabaseDefaultRadioButton.IsChecked != true)
            {
                if (ServerAuthenticationServerButton.IsChecked == true)
                {
                    var userName = UserNameTextBox.Text;
                    var password = PasswordTextBox.Password;
                    if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
                    {
                        result = false;
                    }
                }
            }
            // For an existing instance, moving on needs a connection test that ran and succeeded.
            // A fallback entry with Exists false needs no test.
            if (SelectedDatabase != null && SelectedDatabase.Exists)
            {
                if (!IsConnectionTested || !_connectionTestSucceded)
                {
                    result = false;
                }
            }
            return result;
        }
        /// <summary>
        /// Called when validation failed.
        /// </summary>
        public override void OnValidationFailed()
        {
            RightButtonEnabled = false;
        }
        /// <summary>
        /// Calls validation from dispatcher queue.
        /// </summary>
        private void InvokeValidation()
        {
            // Invoke runs on the UI thread, so the button state can be updated from a caller on
            // another thread. This call blocks until it finishes.
            Dispatcher.Invoke(new Action(() =>
                                             {
                                                 if (Validate())
                                                 {
                                                     OnValidationSuccess();
                                                 }
                                                 else
                                                 {
                                                     OnValidationFailed();
                                                 }
                                             }));
        }

        /// <summary>
        /// Called when validation is successful.
        /// </summary>
        private void OnValidationSuccess()
        {
            RightButtonEnabled = true;
        }
        /// <summary>
        /// Handles the IsVisibleChanged event of the DatabasePage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void DatabasePageIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // With Windows sign-in, empty strings are stored for the user and password, so earlier
            // credentials do not carry over.
            string userName = string.Empty;
            string password = string.Empty;
            if (ServerAuthenticationServerButton.IsChecked == true)
            {
                userName = UserNameTextBox.Text;
                password = PasswordTextBox.Password;
            }
            // The choice is written to the setup variables whenever visibility changes in either
            // direction. Nothing is stored while no entry is selected.
            if (SelectedDatabase != null)
            {
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabaseServerName), SelectedDatabase.ServerName);
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabaseInstanceName), SelectedDatabase.InstanceName);
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabaseUserName), userName);
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabasePassword), password);
                // The flags are written as the strings "1" and "0". The remote flag is the inverse
                // of IsLocal.
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabaseUseExistingInstance), SelectedDatabase.Exists ? "1" : "0");
                Settings.SetVariable(HelperClass.GetEnumValue(Variable.DatabaseUseRemoteInstance), SelectedDatabase.IsLocal ? "0" : "1");
            }
        }
        /// <summary>
        /// Handles the Checked event of the DatabaseDefaultRadioButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void DatabaseDefaultRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            // The wait cursor is restored after the call, but the call is not wrapped in
            // try/finally. If the rescan throws, the cursor stays as a wait cursor.
            Cursor currentCursor = Cursor;
            Cursor = Cursors.Wait;
            // Default mode always uses Windows sign-in. Checking this button also raises its own
            // Checked handler, which runs a validation before the rescan.
            ServerAuthenticationWindowsButton.IsChecked = true;
            UseDefaultDatabaseSettings();
            Cursor = currentCursor;
        }
        
        /// <summary>
        /// Handles the Checked event of the ServerAuthenticationWindowsButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ServerAuthenticationWindowsButtonChecked(object sender, RoutedEventArgs e)
        {
            InstallationEngine.Log(LogLevel.Standard, "Windows Authentication Radio Button checked");
            IsCredentialsEnabled = false;
            if(Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }
        /// <summary>
        /// Handles the Checked event of the ServerAuthenticationServerButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ServerAuthenticationServerButtonChecked(object sender, RoutedEventArgs e)
        {
            InstallationEngine.Log(LogLevel.Standard, "Server Authentication Radio Button checked");
            IsCredentialsEnabled = true;
            if(Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }

        /// <summary>
        /// Handles the Loaded event of the DatabaseSelectionPage control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DatabaseSelectionPageLoaded(object sender, RoutedEventArgs e)
        {
            Cursor currentCursor = Cursor;
            Cursor = Cursors.Wait;
            UseDefaultDatabaseSettings();
            Cursor = currentCursor;
        }
        /// <summary>
        /// Handles the SelectionChanged event of the DatabaseSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void DatabaseSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing the item collection clears the selection and raises this event with no
            // selected entry; the new selection raises it again.
            if (SelectedDatabase == null)
            {
                return;
            }
            // Changing to an existing instance clears the earlier test result, so a new test is
            // needed before moving on.
            if (SelectedDatabase.Exists)
            {
                IsConnectionTested = false;
            }
            // This reads SelectedDatabase after the null check above. It depends on the two-way binding
            // having already set the new item when SelectionChanged fires.
            InstallationEngine.Log(LogLevel.Standard, String.Format("Database changed to '{0}'", SelectedDatabase.DatabaseServer));
            if(Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }
        /// <summary>
        /// Handles the Click event of the DatabaseScanner control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void DatabaseScannerClick(object sender, RoutedEventArgs e)
        {
            Cursor currentCursor = Cursor;
            Cursor = Cursors.Wait;
            EnumerateNetDatabaseServers();
            // The drop-down opens right away so the user sees the scan results.
            DatabaseSelector.IsDropDownOpen = true;
            Cursor = currentCursor;
        }
        /// <summary>
        /// Handles the Click event of the TestConnection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void TestConnectionClick(object sender, RoutedEventArgs e)
        {
            Cursor currentCursor = Cursor;
            Cursor = Cursors.Wait;
            // The result is stored before IsConnectionTested is set, so Validate sees both values
            // together.
            _connectionTestSucceded = TestDatabaseConnection();
            IsConnectionTested = true;
            Cursor = currentCursor;
            if(Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }

        /// <summary>
        /// Handles the TextChanged event of the UserNameTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
        private void UserNameTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            if (Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }
        }
        /// <summary>
        /// Handles the PasswordChanged event of the PasswordTextBox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void PasswordTextBoxPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (Validate())
            {
                OnValidationSuccess();
            }
            else
            {
                OnValidationFailed();
            }                
        }

        /// <summary>
        /// Uses the default database settings.
        /// </summary>
        private void UseDefaultDatabaseSettings()
        {
            InstallationEngine.Log(LogLevel.Standard, "Database settings set to default");
            EnumerateLocalDatabaseServers();
            // An existing local instance is tested automatically with the current sign-in choice.
            // The fallback entry gets no test and is not validated here.
            if(SelectedDatabase != null && SelectedDatabase.Exists)
            {
                _connectionTestSucceded = TestDatabaseConnection();
                IsConnectionTested = true;
                if(Validate())
                {
                    OnValidationSuccess();
                }
                else
                {
                    OnValidationFailed();
                }
            }
        }

        /// <summary>
        /// Enumerates and fills all database servers in the computer's registry.
        /// </summary>
        private void EnumerateLocalDatabaseServers()
        {
            var collection = new ObservableCollection<SqlDatabase>();
            bool instancesFound = false;
            // Instance names are read from both the 32-bit and the 64-bit registry views, because
            // the installer process may be 32-bit. An instance listed in both views is added
            // twice.
            using (RegistryKey localMachineX32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                RegistryKey instanceKey = localMachineX32.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

                if (instanceKey != null)
                {
                    instancesFound = true;
                    foreach (string instanceName in instanceKey.GetValueNames())
                    {
                        // Only instances that already hold every configured product database are
                        // listed. Each check opens a connection, so this can be slow when
                        // instances do not respond.
                        if (HasDatabase(@"(local)\" + instanceName))
                        {
                            collection.Add(new SqlDatabase(instanceName, true, true));
                        }
                    }
                }
            }
            if (Environment.Is64BitOperatingSystem)
            {
                using (RegistryKey localMachineX64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    RegistryKey instanceKey = localMachineX64.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL", false);

                    if (instanceKey != null)
                    {
                        instancesFound = true;
                        foreach (string instanceName in instanceKey.GetValueNames())
                        {
                            if (HasDatabase(@"(local)\" + instanceName))
                            {
                                collection.Add(new SqlDatabase(instanceName, true, true));
                            }
                        }
                    }
                }
            }

            // The fallback entry is added when no registry key exists at all, or when keys exist
            // but no instance passes HasDatabase, so the collection is never empty.
            if (!instancesFound || collection.Count == 0)
            {
                // The fallback uses the stored InstanceName with Exists false, which marks an
                // instance still to be installed.
                collection.Add(new SqlDatabase(InstanceName, false, false));
            }
            ServerNameCollection = collection;
            try
            {
                DatabaseSelector.SelectedValue = GetFirstInstanceWithDatabase();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Enumerates and fills all database servers in the network.
        /// </summary>
        private void EnumerateNetDatabaseServers()
        {
            var collection = new ObservableCollection<SqlDatabase>();
            // The network browse depends on the SQL Browser service and may miss servers. It
            // blocks until the enumeration finishes.
            var database = SqlDataSourceEnumerator.Instance.GetDataSources();
            if(database.Rows.Count > 0)
            {
                bool localFound = false;
                foreach(System.Data.DataRow row in database.Rows)
                {
                    var serverName = row[database.Columns["ServerName"]] as string;
                    var instanceName = row[database.Columns["InstanceName"]] as string;

                    // Default instances have an empty InstanceName and are skipped, as are servers
                    // without all the product databases.
                    if(!string.IsNullOrEmpty(instanceName) && HasDatabase(serverName + @"\" + instanceName))
                    {
                        var sqlDatabase = new SqlDatabase(serverName, instanceName, true, true);
                        collection.Add(sqlDatabase);
                        if(sqlDatabase.IsLocal)
                        {
                            localFound = true;
                        }
                    }
                }
                // When no local instance qualifies, a local entry to be installed is always
                // offered.
                if(!localFound)
                {
                    collection.Add(new SqlDatabase(InstanceName, false, false));
                }
            }
            else
            {
                collection.Add(new SqlDatabase(InstanceName, false, false));
            }
            ServerNameCollection = collection;
            try
            {
                DatabaseSelector.SelectedValue = GetFirstInstanceWithDatabase();
            }
            catch
            {
            }
        }
        /// <summary>
        /// Tests the database connection with the selected database instance.
        /// </summary>
        /// <returns>True if connection was successful.</returns>
        private bool TestDatabaseConnection()
        {
            bool connectionTest = false;
            bool useWindowsAuthentication = false;
            string userName = string.Empty;
            string password = string.Empty;
            if (ServerAuthenticationServerButton.IsChecked == true)
            {
                userName = UserNameTextBox.Text;
                password = PasswordTextBox.Password;
            }
            else
            {
                useWindowsAuthentication = true;
            }
            string databaseServer = SelectedDatabase.DatabaseServer;

            // The connection goes to master, because the product databases may not exist yet.
            var builder = new SqlConnectionStringBuilder { DataSource = databaseServer, InitialCatalog = "master" };
            if(useWindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password;
            }
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    string message = string.Format("Connection to server '{0}' failed.\r\n{1}", databaseServer, ex.ToString());
                    InstallationEngine.Log(LogLevel.Error, message);
                    return SetTestResult(connectionTest, databaseServer);
                }
                // The server-level permission list is read to check that the login can create
                // databases. Opening a connection alone is not enough to pass.
                using (var myCommand = new SqlCommand("SELECT * FROM fn_my_permissions(NULL, 'SERVER')", connection))
                {
                    try
                    {
                        using (var reader = myCommand.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string permission_name = reader.GetString(reader.GetOrdinal("permission_name"));
                                // The match on the permission name is exact and case-sensitive.
                                if (permission_name == "CREATE ANY DATABASE")
                                {
                                    connectionTest = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = string.Format("Permissions not found for server '{0}'.\r\n{1}", databaseServer, ex.ToString());
                        InstallationEngine.Log(LogLevel.Error, message);
                        return SetTestResult(connectionTest, databaseServer);
                    }
                }
                if (!connectionTest)
                {
                    string message = string.Format("You have not enough access permissions for server '{0}'.", databaseServer);
                    InstallationEngine.Log(LogLevel.Error, message);
                }
            }
            return SetTestResult(connectionTest, databaseServer);
        }
        /// <summary>
        /// Tests if the database server has the default database.
        /// </summary>
        /// <param name="databaseServer">The database server.</param>
        /// <returns>True if the server has the default database.</returns>
        private bool HasDatabase(string databaseServer)
        {
            // The result starts as true, so an empty name list counts as having the databases. A
            // query error is only logged and does not make it false.
            var databaseExists = true;
            var useWindowsAuthentication = false;
            var userName = string.Empty;
            var password = string.Empty;
            var sqlDatabaseNames = Common.ConfigurationManager.BootstrapperConfiguration.Instance.SqlDatabaseNames;

            // Without configured database names, no instance counts as having the databases.
            if (sqlDatabaseNames == null)
            {
                return false;
            }
            // Existence is checked with whichever sign-in is currently selected. Each failed
            // connection also writes the failure text into the result box through SetTestResult.
            if(ServerAuthenticationServerButton.IsChecked == true)
            {
                userName = UserNameTextBox.Text;
                password = PasswordTextBox.Password;
            }
            else
            {
                useWindowsAuthentication = true;
            }

            var builder = new SqlConnectionStringBuilder { DataSource = databaseServer, InitialCatalog = "master" };
            if(useWindowsAuthentication)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = userName;
                builder.Password = password;
            }
            using (var connection = new SqlConnection(builder.ConnectionString))
            {
                try
                {
                    connection.Open();
                }
                catch (Exception ex)
                {
                    string message = string.Format("Connection to server '{0}' failed.\r\n{1}", databaseServer, ex.ToString());
                    InstallationEngine.Log(LogLevel.Error, message);
                    return SetTestResult(false, databaseServer);
                }
                // All configured names must exist. The loop stops at the first one that is
                // missing.
                foreach (var databaseName in sqlDatabaseNames)
                {
                    using (var sqlCommand = new SqlCommand("SELECT database_id FROM sys.databases WHERE name = @name", connection))
                    {
                        // The database name is passed as a parameter rather than concatenated into
                        // the SQL.
                        sqlCommand.Parameters.AddWithValue("@name", databaseName);
                        try
                        {
                            using (var reader = sqlCommand.ExecuteReader())
                            {
                                if (!reader.HasRows)
                                {
                                    databaseExists = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            string message = string.Format("Could not acccess server '{0}'.\r\n{1}", databaseServer, ex.ToString());
                            InstallationEngine.Log(LogLevel.Error, message);
                        }
                    }
                }
            }
            return databaseExists;
        }

        /// <summary>
        /// Gets the first instance with an existing database.
        /// If none is found, the first collection item is returned.
        /// </summary>
        /// <returns>The <see cref="SqlDatabase"/> element.</returns>
        private SqlDatabase GetFirstInstanceWithDatabase()
        {
            SqlDatabase result = null;
            foreach (var item in ServerNameCollection)
            {
                if (item.HasDatabase)
                {
                    result = item;
                    break;
                }
            }
            // With no entry holding the databases, the first entry is chosen. On an empty
            // collection this throws, which the callers catch.
            if(result == null)
            {
                result = ServerNameCollection[0];
            }
            return result;
        }
        /// <summary>
        /// Sets the connection test result.
        /// </summary>
        /// <param name="success">if set to <c>true</c> the test was successful.</param>
        /// <param name="databaseServer">The database server.</param>
        private bool SetTestResult(bool success, string databaseServer)
        {
            string text = string.Empty;
            if (success)
            {
                // The message is based on SelectedDatabase, not on the databaseServer that was
                // tested, so during a scan it may describe another entry.
                if (SelectedDatabase != null && SelectedDatabase.HasDatabase)
                {
                    text = string.Format(StringResource["DatabaseConnectionTestDbExists"], databaseServer);
                }
                else
                {
                    text = string.Format(StringResource["DatabaseConnectionTestSucceeded"], databaseServer);
                }
            }
            else
            {
                text = string.Format(StringResource["DatabaseConnectionTestFailed"], databaseServer);
            }
            ConnectionTestResult.Text = text;
            // Returns its input, so callers can set the message and return the result in one
            // statement.
            return success;
        }
    }
}
