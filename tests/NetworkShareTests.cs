/*
 * Checks that a CSV source with a username is read under that account. Each test gets its own
 * temporary folder as a share and copies the shared contacts CSV into it with a given chmod mode.
 * It then imports the file through SourceImporterFactory as "nobody" or as an unknown account. It
 * also checks that ImpersonationUtil switches the process identity and that root is restored
 * afterwards.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ADBulkContacts.Common.Importing.SourceImporters;
using ADBulkContacts.Common.Security;
using ADImport.Security;
using Xunit;

namespace ADBulkContacts.Common.Tests;

/// <summary>
/// Impersonation switches the whole process to another account, so these tests run alone. They
/// run as root, as CI runs them, and read as the local account "nobody".
/// </summary>
[CollectionDefinition(nameof(ImpersonationCollection), DisableParallelization = true)]
public class ImpersonationCollection
{
}

[Collection(nameof(ImpersonationCollection))]
public class NetworkShareTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so this GUID-named folder, the constructor and
    /// Dispose bracket a single test.
    /// </summary>
    private readonly string _share = Path.Combine(Path.GetTempPath(), "adbc-share-" + Guid.NewGuid().ToString("N"));

    public NetworkShareTests() => Directory.CreateDirectory(_share);

    public void Dispose() => Directory.Delete(_share, true);

    [DllImport("libc", SetLastError = true)]
    private static extern int chmod(string path, int mode);

    private string WriteContacts(string fileName, int mode)
    {
        var path = Path.Combine(_share, fileName);
        File.Copy(CsvImportTests.CsvPath, path);
        // Octal 755 (decimal 493) lets other accounts enter the folder, so only the file's own
        // mode decides whether "nobody" can read it.
        chmod(_share, Convert.ToInt32("755", 8));
        chmod(path, mode);
        return path;
    }

    private static int ImportAs(string username, string path)
    {
        // "/tmp/a/x.csv" becomes "\\tmp\a\x.csv", which is a network-style path, so the importer
        // takes its impersonating branch.
        var sourceInfo = new CSVSourceInfo { FilePath = "\\" + path.Replace('/', '\\'), Username = username, Password = SecurityUtils.EncryptString("any password") };
        return SourceImporterFactory.Create(sourceInfo)!.Import().Rows.Count;
    }

    [Fact]
    public void ANetworkPathIsReadAsTheGivenAccount()
    {
        // With 644 "nobody" can read the file and gets its 2 rows, with 600 only root can, and an
        // unknown account fails before any read.
        Assert.Equal(2, ImportAs("nobody", WriteContacts("everyone.csv", Convert.ToInt32("644", 8))));
        Assert.Throws<UnauthorizedAccessException>(() => ImportAs("nobody", WriteContacts("root-only.csv", Convert.ToInt32("600", 8))));
        Assert.Throws<Win32Exception>(() => ImportAs("no-such-account", WriteContacts("unknown.csv", Convert.ToInt32("644", 8))));
        // Even after the two failed imports, the process must be back to root.
        Assert.Equal("root", WindowsIdentity.GetCurrent().Name);
    }

    [Fact]
    public void ImpersonateSwitchesToTheAccountAndUnImpersonateSwitchesBack()
    {
        Assert.True(ImpersonationUtil.Impersonate("", "nobody", ""));
        var impersonated = WindowsIdentity.GetCurrent().Name;
        // The name is captured first so that the asserts run after reverting, and a failed assert
        // cannot leave the process impersonated.
        ImpersonationUtil.UnImpersonate();

        Assert.Equal("nobody", impersonated);
        Assert.Equal("root", WindowsIdentity.GetCurrent().Name);
    }
}
