using System;
using System.IO;
using System.Xml.Linq;
using WelneTro.Utility.MultiLanguage;
using Xunit;

namespace Tests.Lang
{
    [Collection("MultiLanguage")]
    public class MultiLanguageTests : IDisposable
    {
        private readonly string m_dir;

        public MultiLanguageTests()
        {
            // A copy of the shipped Language folder, so the test can write the config.
            m_dir = Path.Combine(Path.GetTempPath(), "lang-" + Guid.NewGuid().ToString("N"));
            CopyDir(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language"), Path.Combine(m_dir, "Language"));
        }

        public void Dispose()
        {
            new PathService(AppDomain.CurrentDomain.BaseDirectory);
            Directory.Delete(m_dir, true);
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

        private string ConfigFile
        {
            get { return Path.Combine(m_dir, "Language", "LanguageConfig.xml"); }
        }

        [Fact]
        public void ChangeLanguage_SwitchesTextsAndIsSavedInLanguageConfig()
        {
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            new PathService(m_dir);

            Assert.Equal("zh-CN", Services.Language.CurrentLanguage);
            Assert.Equal("语言", MultiLanguageHelper.GetMultiLanguage("Common.Language"));

            bool raised = false;
            EventHandler handler = (s, e) => raised = true;
            LanguageService.LanguageChangeEvent += handler;
            try
            {
                new LanguageService().ChangeLanguage("en-US", true);
            }
            finally
            {
                LanguageService.LanguageChangeEvent -= handler;
            }

            Assert.True(raised);
            Assert.Equal("Language", MultiLanguageHelper.GetMultiLanguage("Common.Language", typeof(MultiLanguageTests)));
            Assert.Equal("en-US", LanguageService.SelectLanguageItem.Name);
            Assert.Equal("en-US", XDocument.Load(ConfigFile).Root.Element("languages").Attribute("currentLangauge").Value);

            // The saved choice is what a new start reads back.
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());
            Assert.Equal("en-US", ChangeMultiLanguageHelper.ReadMuliLanXml());
            Assert.Equal("en-US", new LanguageService().CurrentLanguage);
            Assert.Equal("Language", Services.Text.GetText("Common.Language"));
        }

        [Fact]
        public void GetMultiLanguage_PrefersClassTextAndFallsBackToKey()
        {
            File.WriteAllText(Path.Combine(m_dir, "Language", "zh-CN", "Test.xml"),
                "<Language><Text Key=\"T.Shared\" Value=\"共用\" /><Text Key=\"FileShare.Read\" Value=\"只读\" />" +
                "<Class Name=\"Tests.Lang.MultiLanguageTests\"><Text Key=\"T.Shared\" Value=\"专用\" /></Class></Language>");
            new PathService(m_dir);
            MultiLanguageProvider.Instance.Initialize(new DummyContextProvider());

            Assert.Equal("专用", MultiLanguageHelper.GetMultiLanguage("T.Shared", this));
            Assert.Equal("共用", MultiLanguageHelper.GetMultiLanguage("T.Shared"));
            Assert.Equal("共用", MultiLanguageHelper.GetMultiLanguage("T.Shared", typeof(string)));
            Assert.Equal("T.Missing", MultiLanguageHelper.GetMultiLanguage("T.Missing", this));
            // Enum texts: "<type>.<member>", else the member name.
            Assert.Equal("只读", Services.GetText(FileShare.Read));
            Assert.Equal("Write", Services.GetText(FileShare.Write));
        }
    }
}
