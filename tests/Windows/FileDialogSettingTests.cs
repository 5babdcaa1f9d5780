using System.IO;
using LanraBex.Windows.SystemDialogControl;
using WelneTro.Services;
using Xunit;

namespace Tests.Windows
{
    // Both settings files live in the program's Config folder; the tests use the same folder the
    // dialogs use, so they run one after the other.
    [Collection("FileDialogSettings")]
    public class FileDialogSettingTests
    {
        private static string PrepareFile(string name)
        {
            string dir = UiServices.Path.ConfigPath;
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            string file = Path.Combine(dir, name);
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            return file;
        }

        [Fact]
        public void SaveFileDialogSetting_WritesDefaults_ThenRoundTrips()
        {
            string file = PrepareFile("SaveFileDialogSetting.xml");

            SaveFileDialogSetting first = new SaveFileDialogSetting();
            Assert.True(File.Exists(file));
            Assert.Equal(FileInfoView.Detail, first.View);
            Assert.Equal(-1, first.ScaleWidth);
            Assert.Equal("", first.HistoryPath);

            first.View = FileInfoView.LargeIcon;
            first.ScaleWidth = 320;
            first.ScaleHeight = 240;
            first.HistoryPath = "/data/pictures/a-rather-long-file-name-for-the-first-save.jpg";
            first.SaveSetting();
            // A shorter second save must not leave the tail of the first one behind.
            first.HistoryPath = "/b.jpg";
            first.SaveSetting();

            SaveFileDialogSetting second = new SaveFileDialogSetting();
            Assert.Equal(FileInfoView.LargeIcon, second.View);
            Assert.Equal(320, second.ScaleWidth);
            Assert.Equal(240, second.ScaleHeight);
            Assert.Equal("/b.jpg", second.HistoryPath);
        }

        [Fact]
        public void OpenFileDialogSetting_RoundTrips_AndBadValuesKeepDefaults()
        {
            string file = PrepareFile("OpenFileDialogSetting.xml");

            OpenFileDialogSetting first = new OpenFileDialogSetting();
            Assert.True(first.IsCompress);
            Assert.True(first.IsScalable);
            first.View = FileInfoView.SmallIcon;
            first.IsCompress = false;
            first.IsScalable = false;
            first.ScaleWidth = 100;
            first.ScaleHeight = 80;
            first.HistoryPath = "/c.png";
            first.SaveSetting();

            OpenFileDialogSetting second = new OpenFileDialogSetting();
            Assert.Equal(FileInfoView.SmallIcon, second.View);
            Assert.False(second.IsCompress);
            Assert.False(second.IsScalable);
            Assert.Equal(100, second.ScaleWidth);
            Assert.Equal(80, second.ScaleHeight);
            Assert.Equal("/c.png", second.HistoryPath);

            // Unparsable numbers keep the defaults; values read before a broken element stay.
            File.WriteAllText(file, "<Setting><View form=\"x\" /><Compress value=\"0\" /><Scale apply=\"1\" width=\"w\" height=\"7\" /><HistoryPath /></Setting>");
            OpenFileDialogSetting third = new OpenFileDialogSetting();
            Assert.Equal(FileInfoView.Detail, third.View);
            Assert.False(third.IsCompress);
            Assert.True(third.IsScalable);
            Assert.Equal(-1, third.ScaleWidth);
            Assert.Equal(7, third.ScaleHeight);
            Assert.Equal("", third.HistoryPath);
        }
    }
}
