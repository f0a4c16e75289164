/*
 * Round-trip tests for settings and logging. ApplicationSettings saved by one call must be seen by
 * a later Load. Database source info and remote runspace properties must serialize to XML without
 * their secrets in clear text and read back intact. Logger must write to a bare file name and to a
 * path in a new nested folder, and Clear must drop earlier lines. The tests also cover an
 * event-log write and a write-permission check on a missing file.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using ADBulkContacts.Common.Configuration;
using ADBulkContacts.Common.Importing;
using ADBulkContacts.Common.Importing.SourceImporters;
using ADBulkContacts.Common.PS;
using ADBulkContacts.Common.Security;
using ADBulkContacts.Common.Tracing;
using Xunit;

namespace ADBulkContacts.Common.Tests;

public class SettingsAndLoggingTests
{
    [Fact]
    public void SavedSettingsAreWhatTheNextLoadReturns()
    {
        ApplicationSettings.Load();
        var server = "mail-" + Guid.NewGuid().ToString("N");

        new ApplicationSettings { Server = server, Domains = new List<string> { "example.org" } }.Save();

        // Load is polled for up to 10000 ms instead of being read once. SpinUntil returns false on
        // timeout, which fails the assert.
        Assert.True(SpinWait.SpinUntil(() => ApplicationSettings.Load().Server == server, 10000));
        Assert.Equal(new[] { "example.org" }, ApplicationSettings.Load().Domains);
    }

    /// <summary>
    /// Serializes with the declared type T, checks the XML text for the secret, then deserializes
    /// that same text.
    /// </summary>
    private static T WrittenAndReadBack<T>(object value, string secret)
    {
        var serializer = new XmlSerializer(typeof(T));
        var xml = new StringWriter();
        serializer.Serialize(xml, value);
        Assert.DoesNotContain(secret, xml.ToString());
        return (T)serializer.Deserialize(new StringReader(xml.ToString()));
    }

    [Fact]
    public void StoredSecretsAreEncryptedInTheXml()
    {
        // A SourceInfo serializer can write a DBSourceInfo only if SourceInfo declares the derived
        // type to XmlSerializer.
        var sourceInfo = WrittenAndReadBack<SourceInfo>(new DBSourceInfo { DatabaseServer = Dbms.MySql, ConnectionString = "Server=db;Password=db-secret", TableName = "contacts" }, "db-secret");
        var properties = WrittenAndReadBack<RemoteRunspaceProperties>(new RemoteRunspaceProperties { Username = "admin", Password = "ps-secret" }, "ps-secret");

        // The cast also proves that the derived type, not the bare base type, came back.
        Assert.Equal("Server=db;Password=db-secret", ((DBSourceInfo)sourceInfo).ConnectionString);
        Assert.Equal("ps-secret", properties.Password);
    }

    [Fact]
    public void LoggingWritesClearsAndGoesOn()
    {
        // Neither the GUID folder nor "new folder" exists yet, so StartLogging has to create both.
        var folderPath = Path.Combine(Path.GetTempPath(), "adbc-logs-" + Guid.NewGuid().ToString("N"), "new folder", "contacts.log");
        // A bare name is relative to the current directory, which is where File.ReadAllText looks
        // for it below.
        var bareName = "adbc-" + Guid.NewGuid().ToString("N") + ".log";
        try
        {
            Logger.StartLogging(bareName);
            Logger.Write("to a bare file name");
            Logger.StopLogging();
            Logger.StartLogging(folderPath);
            Logger.Write("before {0}", "clear");
            // Clear empties the current file, so only the later line remains.
            Logger.Clear();
            Logger.Write("after clear");
            Assert.Equal(folderPath, Logger.GetLogFilePath());
            Logger.StopLogging();

            Assert.Contains("to a bare file name", File.ReadAllText(bareName));
            var log = File.ReadAllText(folderPath);
            Assert.DoesNotContain("before clear", log);
            Assert.Contains("after clear", log);
        }
        finally
        {
            // Stops logging even when an assert failed; on success this is a second StopLogging
            // call.
            Logger.StopLogging();
            File.Delete(bareName);
        }
    }

    [Fact]
    public void WriteToEventLogWritesAnApplicationLogEntry()
    {
        var message = "contacts imported " + Guid.NewGuid().ToString("N");

        Logger.WriteToEventLog(message);

        // The GUID makes the message unique, so entries from earlier runs cannot match.
        Assert.Contains(new EventLog(Logger.EventLogName).Entries.Cast<EventLogEntry>(), entry => entry.Message == message && entry.Source == Logger.DefaultEventLogSource);
    }

    [Fact]
    public void CheckWritePermissionOfAMissingFileIsFalse()
    {
        // A fresh GUID name in the temp folder guarantees that the file does not exist.
        Assert.False(SecurityUtils.CheckWritePermission(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))));
    }
}
