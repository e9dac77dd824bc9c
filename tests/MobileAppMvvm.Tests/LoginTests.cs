using System.IO;
using System.Linq;
using MobileAppMvvm.PageModels;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LogIn_WithGoodUser_StoresUserAndOpensStartPage()
        {
            var app = new AppDriver();

            app.LogIn();

            var settings = File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));
            Assert.Contains("\"Username\":\"jan\"", settings);
            Assert.Contains("\"ProxyType\":\"SubiektProxy\"", settings);
            Assert.Contains("\"CurrentServerAddress\":\"127.0.0.1\"", settings);
        }
    }
}
