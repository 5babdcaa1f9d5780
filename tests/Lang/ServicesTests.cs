using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using WelneTro.Services;
using WelneTro.Utility.MultiLanguage;
using PathService = WelneTro.Services.PathService;
using Xunit;

namespace Tests.Lang
{
    [Collection("MultiLanguage")]
    public class ServicesTests
    {
        private const string StationId = "LangTestStation";

        /// <summary>
        /// Lays out the program folder (the entry assembly's) as shipped: the Language files,
        /// Config\WorkStationConfig.xml and a Help folder for zh-CN; then selects the station.
        /// </summary>
        private static PathService LoadStation()
        {
            string appPath = UiServices.Path.AppPath;
            string languagePath = Path.Combine(appPath, "Language");
            if (!Directory.Exists(languagePath))
            {
                CopyDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language"), languagePath);
            }
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            new WelneTro.Utility.MultiLanguage.PathService(appPath);
            Directory.CreateDirectory(Path.Combine(appPath, "Config"));
            new XDocument(new XElement("WorkStations",
                new XElement(StationId,
                    new XElement("configFolder",
                        new XAttribute("folder", "Station1"),
                        new XAttribute("Title", "Common.Language"),
                        new XAttribute("Description", "test station")))))
                .Save(Path.Combine(appPath, "Config", "WorkStationConfig.xml"));
            Directory.CreateDirectory(Path.Combine(appPath, "Help", "zh-CN"));
            PathService.WorkStationId = StationId;
            return UiServices.Path;
        }

        private static void CopyDir(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string dir in Directory.GetDirectories(from))
            {
                CopyDir(dir, Path.Combine(to, Path.GetFileName(dir)));
            }
        }

        [Fact]
        public void WorkStationConfig_SetsStationPaths()
        {
            PathService path = LoadStation();
            // The entry assembly, or (under the test runner, which has none) WelneTro.Services itself.
            Assembly app = Assembly.GetEntryAssembly() ?? typeof(PathService).Assembly;
            string appPath = Path.GetDirectoryName(app.Location) + Path.DirectorySeparatorChar;

            Assert.Equal(appPath, path.AppPath);
            Assert.Equal(Path.Combine(appPath, "Config"), path.ConfigPath);
            Assert.Equal(Path.Combine(appPath, "Config", "Station1"), path.WorkStationConfigPath);
            Assert.Equal("Station1", path.WorkStationName);
            // The help folder of the current language, as the language config says.
            Assert.Equal(Path.Combine(appPath, "Help", "zh-CN", "Station1"), path.HelpPath);
            Assert.Equal("语言", path.WorkStationInfo.m_strName);
            Assert.Equal("test station", path.WorkStationInfo.m_strDescription);
        }

        [Fact]
        public void ShowHelp_CreatesTemplateWhenMissingAndShowsItWhenPresent()
        {
            string helpItemPath = Path.Combine(LoadStation().HelpPath, "HelpItem");
            string file = Path.Combine(helpItemPath, "Tests.Lang.ServicesTests.Edit.xml");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            string shown = null;
            HelpService.Help.ShowHelpAction = name => shown = name;
            try
            {
                HelpService.Help.ShowHelp(this, "Edit");
                Assert.Null(shown);
                Assert.True(File.Exists(file));
                Assert.Equal("", XDocument.Load(file).Root.Attribute("HelpTitle").Value);

                HelpService.Help.ShowHelp(typeof(ServicesTests), "Edit");
                Assert.Equal(file, shown);
                Assert.False(HelpService.Help.CreateHelpItem(file));
            }
            finally
            {
                HelpService.Help.ShowHelpAction = null;
            }
        }
    }
}
