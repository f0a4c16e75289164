using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.PS;
using Xunit;

namespace ADBulkContacts.Common.Tests;

/// <summary>
/// The PowerShell stand-in writes each command that it runs to standard output.
/// </summary>
public class ExchangeTests
{
    /// <summary>
    /// Swaps Console.Out for a buffer and restores it in finally, so a throwing action cannot leave
    /// output redirected; empty lines are dropped from the result.
    /// </summary>
    private static string[] CommandsRunBy(Action action)
    {
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
    }

    [Fact]
    public void MailContactEnableUserForV2007AddsTheSnapInFirst()
    {
        var properties = new RemoteRunspaceProperties { ComputerName = "mail.example", Username = "admin", Password = "secret" };

        var commands = CommandsRunBy(() => ExchangeUtilities.MailContactEnableUser("CN=Ann", "dc1.example", "ann@example.org", ExchangeVersion.V2007, properties));

        // For V2007 the Exchange snap-in is added before Enable-MailContact, and each parameter
        // appears as -Name 'value'.
        Assert.Equal(new[]
        {
            "PS https://mail.example:443/PowerShell> Add-PSSnapin -Name 'Microsoft.Exchange.Management.PowerShell.Admin'",
            "PS https://mail.example:443/PowerShell> Enable-MailContact -Identity 'CN=Ann' -ExternalEmailAddress 'ann@example.org' -DomainController 'dc1.example'"
        }, commands);
    }

    [Fact]
    public void MailContactEnableUserForV2013RunsOnTheExchangeShellUriAndLeavesOtherExecutersAlone()
    {
        var properties = new RemoteRunspaceProperties(ExchangeVersion.V2013) { ExchShellUri = "https://mail.example/powershell", Username = "admin", Password = "secret" };
        // A second, unrelated set of properties, used only after the V2013 calls.
        var remote = new RemoteRunspaceProperties { ComputerName = "ex1.example", Port = 5986, Username = "admin", Password = "secret" };

        var commands = CommandsRunBy(() => ExchangeUtilities.MailContactEnableUser("CN=Ann", "dc1.example", "ann@example.org", ExchangeVersion.V2013, properties));
        var error = Assert.Throws<Exception>(() => ExchangeUtilities.MailContactEnableUser("CN=Ann", "dc1.example", "", ExchangeVersion.V2013, properties));
        var later = CommandsRunBy(() => { using var executer = new PowerShellScriptExecuter(remote); executer.ExecuteScript("Get-Mailbox"); });

        Assert.Equal(new[] { "PS https://mail.example/powershell> Enable-MailContact -Identity 'CN=Ann' -ExternalEmailAddress 'ann@example.org' -DomainController 'dc1.example'" }, commands);
        Assert.Equal("Cannot bind argument to parameter 'ExternalEmailAddress' because it is an empty string.", error.Message);
        // The later executer reports its own host and port, so the V2013 calls left no shared
        // address behind.
        Assert.Equal(new[] { "PS https://ex1.example:5986/PowerShell> Get-Mailbox" }, later);
    }

    [Fact]
    public void ExecuteScriptJoinsTheErrorsOfAllRecordsAndTheNextCallStartsWithoutThem()
    {
        using var executer = new PowerShellScriptExecuter(null!);

        // Two Write-Error lines give two error records, and their messages are joined with one
        // space.
        var error = Assert.Throws<Exception>(() => executer.ExecuteScript("Write-Error First failed.\nWrite-Error Second failed."));

        Assert.Equal("First failed. Second failed.", error.Message);
        // Must not throw, because the errors of the previous call have been cleared.
        executer.ExecuteScript("Get-Mailbox");
    }

    [Theory]
    [InlineData("15.1", ExchangeVersion.V2016)]
    [InlineData("15.0", ExchangeVersion.V2013)]
    [InlineData("14.3", ExchangeVersion.V2010)]
    [InlineData("8.3", ExchangeVersion.V2007)]
    [InlineData("6.5", ExchangeVersion.V2003)]
    public void ConvertExchangeVersionMapsTheServerVersion(string version, ExchangeVersion expected)
    {
        Assert.Equal(expected, ExchangeUtilities.ConvertExchangeVersion(new Version(version)));
    }

    [Fact]
    public void ConvertExchangeVersionRefusesAnUnknownVersion()
    {
        var error = Assert.Throws<Exception>(() => ExchangeUtilities.ConvertExchangeVersion(new Version("9.0")));

        // 9.0 matches none of the known versions, and the error message must include it.
        Assert.Contains("9.0", error.Message);
    }
}
