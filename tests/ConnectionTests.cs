/*
 * Checks connecting and disconnecting through Entry by reading Vault.IsConnected after startup,
 * login and logout, and checks that a repeated login or logout answers Unnecessary with its own
 * message.
 */
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Configuration;
using Autodesk.DataManagement.Addin.Framework.Currency;
using Autodesk.DataManagement.Addin.Workflow;
using Xunit;

namespace Autodesk.DataManagement.Addin.Tests
{
    public class ConnectionTests : Fixture
    {
        [Fact]
        public void StartupLogsInOnlyWhenThePreferenceSaysAutoLogin()
        {
            // Without an AutoLogin entry, IsAutoLogin gets null, bool.TryParse fails and the
            // result is false, so startup succeeds without connecting.
            Assert.Equal(ExitCode.Success, Entry.Startup(true).ExitCode);
            Assert.False(Vault.IsConnected);

            string path = Path.Combine(Root, "Preferences.txt");
            // Preferences splits this line at '=' into the name AutoLogin and the value true,
            // which bool.TryParse accepts.
            File.WriteAllText(path, "AutoLogin=true\n");
            SystemOptions.Preferences = new Preferences(path);
            Assert.Equal(ExitCode.Success, Entry.Startup(true).ExitCode);
            Assert.True(Vault.IsConnected);
        }

        [Fact]
        public void LoginConnectsOnceThenAnswersUnnecessary()
        {
            Assert.Equal(ExitCode.Success, Entry.Login(null, this).ExitCode);
            Assert.True(Vault.IsConnected);

            Result again = Entry.Login(null, this);
            Assert.Equal(ExitCode.Unnecessary, again.ExitCode);
            Assert.Equal(Resource.ErrAlreadyLoggedIn, again.Message.Text);
        }

        [Fact]
        public void LoginWithoutAConnectParamSucceedsWithoutConnecting()
        {
            // A provider made with null yields no ConnectParam, so login ends in Success without
            // reaching Vault.Connect.
            Assert.Equal(ExitCode.Success, Entry.Login(new LoginDataProvider(null), this).ExitCode);
            Assert.False(Vault.IsConnected);
        }

        [Fact]
        public void LogoutDisconnectsOnceThenAnswersUnnecessary()
        {
            Entry.Login(null, this);
            Assert.Equal(ExitCode.Success, Entry.Logout(this).ExitCode);
            Assert.False(Vault.IsConnected);

            Result again = Entry.Logout(this);
            Assert.Equal(ExitCode.Unnecessary, again.ExitCode);
            Assert.Equal(Resource.ErrAlreadyLoggedOut, again.Message.Text);
        }
    }
}
