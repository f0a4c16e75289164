/*
 * Holds the settings for a remote PowerShell connection and stores them as XML attributes, keeping
 * the password only in encrypted form. Both constructors fill the same defaults: basic
 * authentication to localhost on port 443 over SSL, certificate checks enabled, and an operation
 * timeout of 180000 ms. They differ only in how the application name and shell address are set.
 */
using System.Management.Automation.Runspaces;
using System.Security;
using System.Xml.Serialization;
using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.Security;

namespace ADBulkContacts.Common.PS;

[Serializable]
public class RemoteRunspaceProperties
{
    [XmlAttribute]
    public string? ComputerName { get; set; }
    [XmlAttribute]
    public AuthenticationMechanism AuthenticationMode { get; set; }
    [XmlAttribute]
    public string? Username { get; set; }
    [XmlIgnore]
    public string? Password { get; set; }
    /// <summary>
    /// This is the serialized form of Password. Reading it encrypts Password, assigning it decrypts
    /// into Password, and an empty value maps to null.
    /// </summary>
    [XmlAttribute]
    public string? EncryptedPassword
    {
        get => string.IsNullOrEmpty(Password) ? null : SecurityUtils.EncryptString(Password);
        set => Password = !string.IsNullOrEmpty(value) ? SecurityUtils.DecryptString(value) : null;
    }
    [XmlAttribute]
    public string? ApplicationName { get; set; }
    [XmlAttribute]
    public string? ShellUri { get; set; }
    [XmlAttribute]
    public string? ExchShellUri { get; set; }
    [XmlAttribute]
    public int Port { get; set; }
    [XmlAttribute]
    public int OperationTimeout { get; set; }
    [XmlAttribute]
    public bool UseSsl { get; set; }
    [XmlAttribute]
    public bool NoEncryption { get; set; }
    [XmlAttribute]
    public bool UseCompression { get; set; }
    [XmlAttribute]
    public bool SkipCACheck { get; set; }
    [XmlAttribute]
    public bool SkipCNCheck { get; set; }
    [XmlAttribute]
    public bool SkipRevocationCheck { get; set; }
    [XmlAttribute]
    public bool UseUTF16 { get; set; }
    [XmlAttribute]
    public bool NoMachineProfile { get; set; }

    public RemoteRunspaceProperties()
    {
        AuthenticationMode = AuthenticationMechanism.Basic;
        ComputerName = "localhost";
        ApplicationName = "/PowerShell";
        ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        Port = 443;
        UseSsl = true;
        // The chained assignment sets all three certificate-check skips to false.
        SkipCACheck = SkipCNCheck = SkipRevocationCheck = false;
        OperationTimeout = 3 * 60 * 1000; // 3 minutes
    }

    public RemoteRunspaceProperties(ExchangeVersion version)
    {
        // For V2013 and V2016, only ExchShellUri is set and ApplicationName stays null. For every
        // other version, ApplicationName is set and ExchShellUri stays null.
        if (version.Equals(ExchangeVersion.V2013) || version.Equals(ExchangeVersion.V2016))
            ExchShellUri = "https://ExchangeServerName/powershell";
        else
            ApplicationName = "/PowerShell";
        ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.Exchange";
        Port = 443;
        AuthenticationMode = AuthenticationMechanism.Basic;
        ComputerName = "localhost";
        UseSsl = true;
        SkipCACheck = SkipCNCheck = SkipRevocationCheck = false;
        OperationTimeout = 3 * 60 * 1000; // 3 minutes
    }
}
