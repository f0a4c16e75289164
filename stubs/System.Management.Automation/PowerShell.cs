// A plain stand-in for the PowerShell engine (System.Management.Automation), which does not run
// under Mono, and for the Exchange servers it would reach. It has only the members that src/PS and
// src/Exchange use. It runs nothing: it lets the code run and writes what it was asked to run to
// standard output, one line a command, behind the runspace's address.
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        public Runspace? Runspace { get; set; }
        public PSCommand Commands { get; } = new();
        public PSDataStreams Streams { get; } = new();

        public static PowerShell Create() => new();

        public PowerShell AddScript(string script)
        {
            Commands.AddCommand(new Command(script, true));
            return this;
        }

        /// <summary>
        /// A parameter with a null or empty value and a script line that starts with Write-Error add
        /// an error record instead of running.
        /// </summary>
        public void Invoke()
        {
            if (Runspace == null || !Runspace.IsOpen)
                throw new InvalidOperationException("The runspace is not open.");
            foreach (var command in Commands.Items)
            {
                if (command.IsScript)
                {
                    foreach (var line in command.CommandText.Split('\n').Select(l => l.Trim()))
                        if (line.StartsWith("Write-Error", StringComparison.OrdinalIgnoreCase))
                            Streams.Error.Add(new ErrorRecord(new Exception(line.Substring("Write-Error".Length).Trim())));
                    Console.WriteLine($"PS {Runspace.Address}> {command.CommandText}");
                    continue;
                }
                var emptyParameter = command.Parameters.FirstOrDefault(p => string.IsNullOrEmpty(p.Value?.ToString()));
                if (emptyParameter.Key != null)
                {
                    Streams.Error.Add(new ErrorRecord(new Exception($"Cannot bind argument to parameter '{emptyParameter.Key}' because it is an empty string.")));
                    continue;
                }
                var text = new StringBuilder(command.CommandText);
                foreach (var parameter in command.Parameters)
                    text.Append($" -{parameter.Key} '{parameter.Value!.ToString().Replace("'", "''")}'");
                Console.WriteLine($"PS {Runspace.Address}> {text}");
            }
        }

        public void Dispose()
        {
        }
    }

    public sealed class PSCommand
    {
        internal List<Command> Items { get; } = new();

        public PSCommand AddCommand(Command command)
        {
            Items.Add(command);
            return this;
        }

        public void Clear() => Items.Clear();
    }

    public sealed class PSDataStreams
    {
        public List<ErrorRecord> Error { get; } = new();
    }

    public sealed class ErrorRecord
    {
        public ErrorRecord(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    /// <summary>
    /// Nothing signs in here, so the credential is not kept.
    /// </summary>
    public sealed class PSCredential
    {
        public PSCredential(string? userName, SecureString password)
        {
        }
    }
}

namespace System.Management.Automation.Runspaces
{
    public enum AuthenticationMechanism
    {
        Default,
        Basic,
        Negotiate,
        NegotiateWithImplicitCredential,
        Credssp,
        Digest,
        Kerberos
    }

    public sealed class Command
    {
        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
        }

        public string CommandText { get; }
        public bool IsScript { get; }
        public CommandParameterCollection Parameters { get; } = new();
    }

    public sealed class CommandParameterCollection : List<KeyValuePair<string, object?>>
    {
        public void Add(string name, object? value) => Add(new KeyValuePair<string, object?>(name, value));
    }

    public sealed class Runspace : IDisposable
    {
        internal Runspace(string address) => Address = address;

        internal string Address { get; }
        internal bool IsOpen { get; private set; }

        public void Open() => IsOpen = true;

        public void Close() => IsOpen = false;

        public void Dispose() => Close();
    }

    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace() => new("localhost");

        public static Runspace CreateRunspace(WSManConnectionInfo connectionInfo) => new(connectionInfo.Address);
    }

    /// <summary>
    /// The address is the URI given, or is built from the scheme, computer name, port and
    /// application name.
    /// </summary>
    public sealed class WSManConnectionInfo
    {
        public WSManConnectionInfo(Uri uri, string? shellUri, PSCredential credential) => Address = uri.OriginalString;

        public WSManConnectionInfo(bool useSsl, string? computerName, int port, string? appName, string? shellUri, PSCredential credential)
        {
            Address = $"{(useSsl ? "https" : "http")}://{computerName}:{port}{appName}";
            Port = port;
        }

        internal string Address { get; }
        public int Port { get; set; }
        public bool UseCompression { get; set; }
        public bool NoEncryption { get; set; }
        public bool SkipCACheck { get; set; }
        public bool SkipCNCheck { get; set; }
        public bool SkipRevocationCheck { get; set; }
        public bool UseUTF16 { get; set; }
        public bool NoMachineProfile { get; set; }
        public int OperationTimeout { get; set; }
        public AuthenticationMechanism AuthenticationMechanism { get; set; }
    }
}
