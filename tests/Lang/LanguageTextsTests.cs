using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests.Lang
{
    /// <summary>
    /// Every literal key that the compiled files of the solution's projects look up through 039
    /// (GetMultiLanguage, Text.GetText, or a method handing its string parameter on to one of them)
    /// has a text in each language the language menus offer, as shipped beside the program.
    /// </summary>
    public class LanguageTextsTests
    {
        private static readonly Regex s_Lookup = new Regex(@"\b(?:GetMultiLanguage|GetText)\s*\(\s*((?:[^(),""]|""(?:[^""\\]|\\.)*"")*)[,)]");
        private static readonly Regex s_Literal = new Regex(@"@?""((?:[^""\\]|\\.)*)""");

        [Fact]
        public void EveryLookedUpKey_HasATextInEachLanguage()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DeviceTools.sln")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
            }
            Dictionary<string, string> keys = LookedUpKeys(root);
            Assert.Contains("MainWindow.StartMenuShortcutName", keys.Keys);

            List<string> missing = new List<string>();
            List<Dictionary<string, string>> languages = new List<Dictionary<string, string>>();
            foreach (string lang in new[] { "zh-CN", "zh-TW", "en-US" })
            {
                Dictionary<string, string> texts = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language", lang), "*.xml")
                    .SelectMany(f => XDocument.Load(f).Root.Descendants("Text"))
                    .GroupBy(t => (string)t.Attribute("Key")).ToDictionary(g => g.Key, g => (string)g.Last().Attribute("Value"));
                missing.AddRange(keys.Where(k => !texts.ContainsKey(k.Key)).Select(k => lang + ": " + k.Key + "    (" + k.Value + ")"));
                languages.Add(texts);
            }
            Assert.True(missing.Count == 0, "Keys without a text:" + Environment.NewLine + string.Join(Environment.NewLine, missing));
            // The installer makes the start-menu folder under one key, the uninstallers remove it under the other.
            Assert.All(languages, texts => Assert.Equal(texts["MainWindow.StartMenuShortcutName"], texts["MainWindow.LanraBexShortcutName"]));
        }

        /// <summary>
        /// Key → first file that looks it up, over the compiled files of every project but the tests.
        /// </summary>
        public static Dictionary<string, string> LookedUpKeys(string root)
        {
            List<string> all = Directory.GetFiles(root, "*.cs", SearchOption.AllDirectories).Select(Normal)
                .Where(f => !Regex.IsMatch(f.Substring(root.Length), "/(bin|obj)/")).ToList();
            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (string project in Directory.GetDirectories(root).Where(d => Path.GetFileName(d) != "tests").SelectMany(d => Directory.GetFiles(d, "*.csproj")))
            {
                string dir = Path.GetDirectoryName(project);
                HashSet<string> files = new HashSet<string>(Matching(all, dir, "**/*.cs"));
                foreach (XElement item in XDocument.Load(project).Root.Elements("ItemGroup").Elements("Compile"))
                {
                    foreach (string pattern in ((string)item.Attribute("Include") ?? "").Split(';').Where(p => p != "" && !p.Contains("@(")))
                    {
                        files.UnionWith(Matching(all, dir, pattern));
                    }
                    foreach (string pattern in ((string)item.Attribute("Remove") ?? "").Split(';').Where(p => p != "" && !p.Contains("@(")))
                    {
                        files.ExceptWith(Matching(all, dir, pattern));
                    }
                }
                foreach (string file in files)
                {
                    string code = File.ReadAllText(file);
                    List<string> found = new List<string>();
                    foreach (Match call in s_Lookup.Matches(code))
                    {
                        string arg = call.Groups[1].Value.Trim();
                        if (arg.Contains("+"))
                        {
                            continue;   // a key put together at run time
                        }
                        found.AddRange(s_Literal.Matches(arg).Cast<Match>().Select(m => m.Groups[1].Value));
                        if (Regex.IsMatch(arg, @"^\w+$"))
                        {
                            // A method that hands its string parameter on: the literals its callers in this file pass.
                            Match method = Regex.Matches(code.Substring(0, call.Index), @"(\w+)\s*\(\s*string\s+" + arg + @"\b").Cast<Match>().LastOrDefault();
                            if (method != null)
                            {
                                found.AddRange(Regex.Matches(code, @"\b" + method.Groups[1].Value + @"\(\s*" + s_Literal).Cast<Match>().Select(m => m.Groups[1].Value));
                            }
                        }
                    }
                    foreach (string key in found.Where(k => !keys.ContainsKey(k)))
                    {
                        keys.Add(key, file.Substring(Normal(root).Length + 1));
                    }
                }
            }
            return keys;
        }

        private static string Normal(string path)
        {
            return path.Replace('\\', '/').TrimEnd('/');
        }

        /// <summary>
        /// The files an MSBuild item pattern (**, *) relative to the project folder names.
        /// </summary>
        private static IEnumerable<string> Matching(List<string> all, string dir, string pattern)
        {
            List<string> parts = new List<string>();
            foreach (string part in Normal(dir + "/" + pattern).Split('/'))
            {
                if (part == "..") parts.RemoveAt(parts.Count - 1);
                else if (part != ".") parts.Add(part);
            }
            string rx = Regex.Escape(string.Join("/", parts)).Replace(@"\*\*/", "(.*/)?").Replace(@"\*\*", ".*").Replace(@"\*", "[^/]*");
            Regex glob = new Regex("^" + rx + "$");
            return all.Where(f => glob.IsMatch(f));
        }
    }
}
