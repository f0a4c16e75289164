/*
 * Builds Exchange management PowerShell commands and runs each one in its own
 * PowerShellScriptExecuter session for the chosen Exchange version. MailContactEnableUser picks
 * the Enable-MailContact parameters by version. ExecuteCommand opens the session and, for versions
 * other than 2010, 2013 and 2016, first runs an Add-PSSnapin command from GetPsSnapinCommand.
 * ConvertExchangeVersion maps a numeric server version to the enum the other methods take.
 */
using System;

using System.Management.Automation;
using System.Management.Automation.Runspaces;

using ADBulkContacts.Common.Exchange;
using ADBulkContacts.Common.PS;

namespace ADBulkContacts.Common.Exchange
{
    #region ExchangeVersion

       /// <summary>
       /// None and V2003 also reach the switches below; None follows the default branches wherever
       /// it is passed.
       /// </summary>
       public enum ExchangeVersion
    {
        None,
        V2003,
        V2007,
        V2010,
        V2013,
        V2016
    }

    #endregion

    public static class ExchangeUtilities
    {
        #region PS SnapIn Constants

        private const string Exch2007PsSnapinName = "Microsoft.Exchange.Management.PowerShell.Admin";
        private const string Exch2010PsSnapinName = "Microsoft.Exchange.Management.PowerShell.E2010";
        private const string Exch2013PsSnapinName = "Microsoft.Exchange.Management.PowerShell.SnapIn";

        #endregion

        public static void MailContactEnableUser(string userIdentity, string domainController, string emailAddress, ExchangeVersion version, RemoteRunspaceProperties remoteRunspaceProperties)
        {
            // Case order does not matter here: V2003 matches its own empty case and runs nothing,
            // V2010 sends no DomainController, and every other value, None included, goes to
            // default.
            switch (version)
            {
                case ExchangeVersion.V2010:
                    var cmd2 = new Command("Enable-MailContact");
                    cmd2.Parameters.Add("Identity", userIdentity);
                    cmd2.Parameters.Add("ExternalEmailAddress", emailAddress);
                    ExecuteCommand(cmd2, version, remoteRunspaceProperties);
                    break;
                default:
                    var cmd = new Command("Enable-MailContact");
                    cmd.Parameters.Add("Identity", userIdentity);
                    cmd.Parameters.Add("ExternalEmailAddress", emailAddress);
                    // Only the default branch passes the domain controller, so for V2007, V2013,
                    // V2016 and None the command targets that controller.
                    cmd.Parameters.Add("DomainController", domainController);
                    ExecuteCommand(cmd, version, remoteRunspaceProperties);
                    break;
                case ExchangeVersion.V2003: break;
            }
        }

        private static void ExecuteCommand(Command cmd, ExchangeVersion version, RemoteRunspaceProperties remoteRunspaceProperties)
        {
            using (var psRunner = new PowerShellScriptExecuter(remoteRunspaceProperties, version))
            {
                psRunner.Open();

                //need to use below code or need to use PSSession in the script to not get the snapin unloaded error
                if (version.Equals(ExchangeVersion.V2016) || version.Equals(ExchangeVersion.V2013) || version.Equals(ExchangeVersion.V2010))
                {
                    psRunner.ExecuteCommand(cmd);
                }
                else
                {
                    // Only V2007 and None reach this branch from MailContactEnableUser; the
                    // snap-in command runs first in the same executer, then the actual command.
                    psRunner.ExecuteCommand(GetPsSnapinCommand(version));
                    psRunner.ExecuteCommand(cmd);
                }
                
                psRunner.Close();
            }
        }

        private static Command GetPsSnapinCommand(ExchangeVersion version)
        {
            var cmd = new Command("Add-PSSnapin");

            switch (version)
            {
                case ExchangeVersion.V2007:
                    cmd.Parameters.Add("Name", Exch2007PsSnapinName);
                    break;
                case ExchangeVersion.V2010:
                    cmd.Parameters.Add("Name", Exch2010PsSnapinName);
                    break;
                default:
                    // Reached for None in practice, since V2007 is the only other value that gets
                    // here from ExecuteCommand; None therefore loads the 2013 snap-in name.
                    cmd.Parameters.Add("Name", Exch2013PsSnapinName);
                    break;
            }
            return cmd;
        }

        public static ExchangeVersion ConvertExchangeVersion(Version version)
        {
            switch (version.Major)
            {
                case 15:
                    // Major 15 with minor 1 gives V2016; any other minor, for example 15.0 or
                    // 15.2, gives V2013.
                    return version.Minor.Equals(1) ? ExchangeVersion.V2016 : ExchangeVersion.V2013;
                case 14:
                    return ExchangeVersion.V2010;
                case 8:
                    return ExchangeVersion.V2007;
            }
            // Only the exact pair 6.5 maps to V2003; any other unmatched version, such as 6.0 or
            // 9.0, throws with the ErrorUnsupportedExchangeVersion resource message.
            if (version.Major == 6 && version.Minor == 5)
            {
                return ExchangeVersion.V2003;
            }
            throw new Exception(string.Format(Common.Properties.Resources.ErrorUnsupportedExchangeVersion, version));
        }

    }
}
