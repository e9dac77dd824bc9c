/*
 * Checks that a new app starts on the login page and writes default settings with server port 9995
 * into the driver's files folder.
 */
using System.IO;
using MobileAppMvvm.PageModels;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsTheLoginPage_AndWritesTheDefaultSettingsInTheSandbox()
        {
            var app = new AppDriver();

            app.WaitForLine("page shown: LoginPage");
            Assert.IsType<LoginPageModel>(app.PageModel<LoginPageModel>());
            var settings = File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));
            Assert.Contains("\"ServerPort\":9995", settings);
        }
    }
}
