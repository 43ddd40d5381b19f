/*
 * Checks that a language chosen through UserSettings is written to the settings XML and read back.
 * A fresh temp directory is used so the first load finds no file and returns null.
 */
using System.IO;
using AX_Tools.Models;
using Xunit;

namespace AX_Tools.Tests
{
    public class StartSettingsTests
    {
        [Fact]
        public void UserSettings_KeepsChosenLanguage()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            XMLSerializer.SettingsFilePath = Path.Combine(dir, "user_setting.xml");

            Assert.Null(XMLSerializer.LoadSettings<UserSettings>());
            new UserSettings().SetLanguage("en-US");
            Assert.Equal("en-US", XMLSerializer.LoadSettings<UserSettings>().Language);
            Directory.Delete(dir, true);
        }
    }
}
