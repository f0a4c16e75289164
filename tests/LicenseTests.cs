/*
 * Tests license handling in Utilities and LicenseSettings. A license saved to a temporary file
 * must not show the customer name as plain text and must load back field for field. Online
 * validation of an arbitrary key and offline validation with no license file must both fail. The
 * static constructor copies this test assembly's configured settings into the common assembly's
 * Settings object before any test reads LicenseFilePath.
 */
using System.Configuration;
using ADBulkContacts.Common.Configuration;
using ADBulkContacts.Common.Helpers;
using Xunit;

namespace ADBulkContacts.Common.Tests;

public class LicenseTests
{
    /// <summary>
    /// The Settings type is found by its full name and its static Default property is read with a
    /// null target, so renaming that type makes GetType return null and the type initializer throw.
    /// </summary>
    private static readonly SettingsBase Settings = (SettingsBase)typeof(Utilities).Assembly
        .GetType("ADBulkContacts.Common.Properties.Settings").GetProperty("Default").GetValue(null);

    /// <summary>
    /// Mono's settings provider reads only the entry assembly's config file, and a test host has
    /// none, so the settings that this test assembly's config file gives are applied here.
    /// </summary>
    static LicenseTests()
    {
        var section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/ADBulkContacts.Common.Properties.Settings");
        // Each element's inner XML text is stored as a string, replacing whatever the Default
        // instance held for that name.
        foreach (SettingElement setting in section.Settings)
            Settings[setting.Name] = setting.Value.ValueXml.InnerText;
    }

    /// <summary>
    /// Resolved against the Utilities assembly's location on every read, using the value that the
    /// static constructor copied in.
    /// </summary>
    private static string LicenseFilePath => Utilities.GetFullPathRelativeToAssembly((string)Settings["LicenseFilePath"]);

    [Fact]
    public void SavedLicenseIsEncryptedAndLoadsBack()
    {
        var path = Path.GetTempFileName();
        try
        {
            new LicenseSettings { LicenseKey = "KEY-1", ProductReleaseNo = "1.0.0.0", CustomerName = "Ann Lee", RegistrationDate = "01 March 2026", MaintenanceExpiryDate = "01 March 2027" }.Save(path);

            // Shows only that the name is not stored in clear text, not which cipher is used.
            Assert.DoesNotContain("Ann Lee", File.ReadAllText(path));
            var license = LicenseSettings.Load(path);
            Assert.Equal(new[] { "KEY-1", "1.0.0.0", "Ann Lee", "01 March 2026", "01 March 2027" },
                new[] { license.LicenseKey, license.ProductReleaseNo, license.CustomerName, license.RegistrationDate, license.MaintenanceExpiryDate });
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void ValidateLicenseIsRefusedByTheLicenseServer()
    {
        Assert.False(Utilities.ValidateLicense("SOME-KEY"));
        // A refused key must not leave a license file behind, so this relies on no file existing
        // before the call.
        Assert.False(File.Exists(LicenseFilePath));
    }

    [Fact]
    public void WithoutALicenseFileNothingIsLicensed()
    {
        Assert.False(File.Exists(LicenseFilePath));
        // With no file to read, every cached license field must be null or empty as well.
        Assert.False(Utilities.ValidateLicenseOffline());
        Assert.All(new[] { Utilities.LicenseKey, Utilities.ProductReleaseNo, Utilities.CustomerName, Utilities.RegistrationDate, Utilities.MaintenanceExpiryDate }, value => Assert.True(string.IsNullOrEmpty(value)));
    }
}
