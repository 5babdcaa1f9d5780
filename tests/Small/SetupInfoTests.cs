using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SyvoRo.Uninstall;
using Xunit;

namespace Tests.Small
{
    /// <summary>003/015 setup.json, read into SetupInfo the way App.GetSetupInfo does.</summary>
    public class SetupInfoTests
    {
        [Fact]
        public void Shipped_setup_json_gives_the_registry_key_and_shortcuts()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "setup.json");
            SetupInfo info = JsonConvert.DeserializeObject<SetupInfo>(File.ReadAllText(path));

            Assert.False(string.IsNullOrEmpty(info.general.regKey));
            Assert.NotEmpty(info.shortcut.desktop);
            Assert.All(info.shortcut.desktop.Concat(info.shortcut.startMenu), s =>
            {
                Assert.False(string.IsNullOrEmpty(s.name));
                Assert.False(string.IsNullOrEmpty(s.target));
                Assert.False(string.IsNullOrEmpty(s.Icon));
            });
        }

        [Fact]
        public void Sections_absent_from_the_file_stay_null()
        {
            SetupInfo info = JsonConvert.DeserializeObject<SetupInfo>("{\"general\":{\"regKey\":\"K\"}}");
            Assert.Equal("K", info.general.regKey);
            Assert.Null(info.general.startEXE);
            Assert.Null(info.shortcut);
            Assert.Null(JsonConvert.DeserializeObject<SetupInfo>("null"));
        }
    }
}
