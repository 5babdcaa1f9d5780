/*
 * Merges XAML resource dictionaries from a style folder into the application resources and then
 * looks up styles and storyboards in them by key. Only files named in a theme XML file are loaded,
 * and LoadStyleList supplies those names in lowercase. LoadStyle has to run before GetStyle or
 * GetStoryboard can find anything, because both read Application.Current.Resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace LanraBex.Windows
{
    /// <summary>
    /// 样式配置管理类
    /// </summary>
    public class StyleManager
    {
        /// <summary>
        /// 载入Style
        /// </summary>
        /// <param name="stylePath"></param>
        public static void LoadStyle(string stylePath = "")
        {
            string styleUrl = stylePath;
            // An empty path or a directory that does not exist falls back to the Style folder
            // under the application base directory.
            if (string.IsNullOrEmpty(styleUrl) || !Directory.Exists(styleUrl))
            {
                styleUrl = AppDomain.CurrentDomain.BaseDirectory + "Style";
            }
            if (Directory.Exists(styleUrl))
            {
                var styleList = LoadStyleList();
                string[] strArray = Directory.GetFiles(styleUrl);
                foreach (string s in strArray)
                {
                    FileInfo info = new FileInfo(s);
                    // Extension and file name are compared in lowercase, so "Main.XAML" matches a
                    // listed "main.xaml". If the list is empty, no file is loaded.
                    if (info.Extension.ToLower() == ".xaml" && styleList.Contains(info.Name.ToLower()))
                    {
                        ResourceDictionary d = (ResourceDictionary)XamlReader.Load(XmlReader.Create(s));
                        // Dictionaries are added in the order the directory listing returns them.
                        // For a duplicate key, a dictionary merged later takes precedence.
                        Application.Current.Resources.MergedDictionaries.Add(d);
                    }
                }
            }
        }


        /// <summary>
        /// 获取控件的样式
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static Style GetStyle(string strName)
        {
            // Returns null when the key is absent or its resource is not a Style.
            return Application.Current.Resources[strName] as Style;
        }

        /// <summary>
        /// 获取控件的故事板
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        public static Storyboard GetStoryboard(string strName)
        {
            return Application.Current.Resources[strName] as Storyboard;
        }

        private static List<string> LoadStyleList()
        {
            // ThemeInfo.xml is preferred, and DefaultThemeInfo.xml is read only when it is
            // missing.
            string csFile = AppDomain.CurrentDomain.BaseDirectory + "\\ThemeInfo.xml";
            List<string> configFiles = new List<string>();
            if (!File.Exists(csFile))
            {
                csFile = AppDomain.CurrentDomain.BaseDirectory + "\\DefaultThemeInfo.xml";
            }
            if (File.Exists(csFile))
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xd.XmlResolver = null;
                // A parse error is swallowed and yields an empty or partial list, so LoadStyle
                // then loads only the files read before the error.
                try
                {
                    xd.Load(csFile);
                    foreach (XmlNode item in xd.GetElementsByTagName("ThemeFile"))
                    {
                        // Names are trimmed and lowercased so they compare with the lowercased
                        // file names in LoadStyle.
                        configFiles.Add(item.InnerText.Trim().ToLower());
                    }
                }
                catch
                { }
            }
            return configFiles;
        }
    }
}
