/*
 * Runs PowerShell scripts and commands through one runspace and pipeline that the executer owns.
 * The runspace is local, or remote over WS-Management when remote properties are supplied.
 * ExecuteScript and ExecuteCommand open the runspace on demand, clear the shared pipeline, invoke
 * it and turn any error records into one exception. Close only closes the runspace; Dispose closes
 * it if it is open, then disposes both the runspace and the pipeline. The exchange version picks
 * which form of connection info is built.
 */
using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.Security;
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;

namespace ADBulkContacts.Common.PS
{
    public class PowerShellScriptExecuter : IDisposable
    {
        /// <summary>
        /// Set to true only after the runspace opens and set to false by Close; the Execute methods
        /// read it to decide whether to call Open first.
        /// </summary>
        private bool _isOpen;
        private PowerShell _powerShell;
        private Runspace _runspace;
        /// <summary>
        /// The version given to this executer's two-argument constructor; it chooses how this
        /// executer connects.
        /// </summary>
        private ExchangeVersion _exchangeVersion;

        public RemoteRunspaceProperties RemoteRunspaceProperties { get; private set; }

        /// <summary>
        /// With this constructor the version field keeps its default value, so
        /// GetWsManConnectionInfo takes whichever branch that value selects.
        /// </summary>
        public PowerShellScriptExecuter(RemoteRunspaceProperties remoteRunspaceProperties)
        {
            this.RemoteRunspaceProperties = remoteRunspaceProperties;
        }

        public PowerShellScriptExecuter(RemoteRunspaceProperties remoteRunspaceProperties, ExchangeVersion exchangeVersion)
        {
            this.RemoteRunspaceProperties = remoteRunspaceProperties;
            _exchangeVersion = exchangeVersion;
        }

        public void Dispose()
        {
            if (_isOpen)
            {
                Close();
            }
            if (_runspace != null)
            {
                _runspace.Dispose();
            }
            if (_powerShell != null)
            {
                _powerShell.Dispose();
            }
        }

        public void Open()
        {
            // Opening again after Close releases the runspace and pipeline that Close left behind.
            _powerShell?.Dispose();
            _runspace?.Dispose();
            // Null properties give a local runspace; otherwise the connection info built from them
            // decides host, credentials and transport.
            if (this.RemoteRunspaceProperties != null)
            {
                WSManConnectionInfo connectionInfo = GetWsManConnectionInfo(this.RemoteRunspaceProperties);
                _runspace = RunspaceFactory.CreateRunspace(connectionInfo);
            }
            else
            {
                _runspace = RunspaceFactory.CreateRunspace();
            }

            _runspace.Open();
            _powerShell = PowerShell.Create();
            _powerShell.Runspace = _runspace;
            // The flag is set last, so if Open throws the executer stays marked closed and the
            // next Execute call tries Open again.
            _isOpen = true;
        }

        public void Close()
        {
            // Calls the runspace directly, so Open must have run first; the pipeline object is
            // kept until the next Open or Dispose.
            _runspace.Close();
            _isOpen = false;
        }

        public void ExecuteScript(string script)
        {
            if (!_isOpen)
            {
                Open();
            }
            // The shared pipeline still holds the previous call's command and error records, so
            // both are cleared first or that command would run again and its errors fail this call.
            _powerShell.Commands.Clear();
            _powerShell.Streams.Error.Clear();
            _powerShell.AddScript(script);
            _powerShell.Invoke();
            HandleErrors();
        }

        public void ExecuteCommand(Command command)
        {
            if (!_isOpen)
            {
                Open();
            }
            _powerShell.Commands.Clear();
            _powerShell.Streams.Error.Clear();
            // The same clearing as in ExecuteScript runs first; whatever Invoke returns is
            // discarded and only the error stream is checked afterwards.
            _powerShell.Commands.AddCommand(command);
            _powerShell.Invoke();
            HandleErrors();
        }

        private void HandleErrors()
        {
            // Errors written to the error stream do not make Invoke throw, so this check is what
            // makes them fail the call. For example, two records with messages "A" and "B" give
            // the message "A B" once the trailing space is trimmed, and the first record's
            // exception becomes the inner exception.
            if (_powerShell.Streams.Error.Count > 0)
            {
                StringBuilder message = new StringBuilder();
                foreach (ErrorRecord err in _powerShell.Streams.Error)
                {
                    message.AppendFormat("{0} ", err.Exception.Message);
                }
                throw new Exception(message.ToString().Trim(), _powerShell.Streams.Error[0].Exception);
            }
        }

        private WSManConnectionInfo GetWsManConnectionInfo(RemoteRunspaceProperties remoteRunspaceProperties)
        {
            // The password is held as plain text in the properties and is converted to a
            // SecureString here, so both branches use the same credential.
            PSCredential adminCreds = new PSCredential(remoteRunspaceProperties.Username, SecurityUtils.ConvertToSecureString(remoteRunspaceProperties.Password));

            // V2013 and V2016 connect through the full URI in ExchShellUri and copy only the port
            // and the compression, encryption and certificate flags. Other versions build the
            // address from the SSL flag, computer name, port and application name and copy a wider
            // set of options, including authentication, timeout and revocation checking.
            if (_exchangeVersion.Equals(ExchangeVersion.V2013) || _exchangeVersion.Equals(ExchangeVersion.V2016))
            {
                return new WSManConnectionInfo(new Uri(remoteRunspaceProperties.ExchShellUri), remoteRunspaceProperties.ShellUri, adminCreds)
                {
                    Port = remoteRunspaceProperties.Port,
                    UseCompression = remoteRunspaceProperties.UseCompression,
                    NoEncryption = remoteRunspaceProperties.NoEncryption,
                    SkipCACheck = remoteRunspaceProperties.SkipCACheck,
                    SkipCNCheck = remoteRunspaceProperties.SkipCNCheck
                };
            }
            else
            {
                WSManConnectionInfo connInfo = new WSManConnectionInfo(
                                                            remoteRunspaceProperties.UseSsl,
                                                            remoteRunspaceProperties.ComputerName,
                                                            remoteRunspaceProperties.Port,
                                                            remoteRunspaceProperties.ApplicationName,
                                                            remoteRunspaceProperties.ShellUri,
                                                            adminCreds);

                connInfo.AuthenticationMechanism = remoteRunspaceProperties.AuthenticationMode;
                connInfo.OperationTimeout = remoteRunspaceProperties.OperationTimeout;
                connInfo.NoEncryption = remoteRunspaceProperties.NoEncryption;
                connInfo.UseCompression = remoteRunspaceProperties.UseCompression;
                connInfo.SkipCACheck = remoteRunspaceProperties.SkipCACheck;
                connInfo.SkipCNCheck = remoteRunspaceProperties.SkipCNCheck;
                connInfo.SkipRevocationCheck = remoteRunspaceProperties.SkipRevocationCheck;
                connInfo.UseUTF16 = remoteRunspaceProperties.UseUTF16;
                connInfo.NoMachineProfile = remoteRunspaceProperties.NoMachineProfile;
                return connInfo;
            }
        }
    }
}
