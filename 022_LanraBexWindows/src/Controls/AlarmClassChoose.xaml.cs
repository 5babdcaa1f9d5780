/*
 * Builds a WPF panel of alarm-class checkboxes and saves the user's choices to an XML file in the
 * workstation cache folder. A caller passes the alarm class list to GetAllAlarmClass, which groups
 * it into the static s_alarmClass map by level and id. It then builds one expander per level into
 * spAlarmClass and one per key of s_alarmCustomClass into exAlarmCustomClass. Each checkbox it
 * builds is recorded in CommCheckBox or AlarmCondtionCheckBox, and the click and
 * check-all/uncheck-all handlers look boxes up in those maps. Starting states come either from the
 * saved file, read by ReadSelectedAlarmClass, or from a filter dictionary, and
 * SaveSelectedAlarmClass writes the current states back in the layout that ReadSelectedAlarmClass
 * expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using WelneTro.Common;
using WelneTro.Services;
using WelneTro.UiMessage;
using WelneTro.UiObject;
using WelneTro.Utility.MultiLanguage;

namespace LanraBex.Windows.Controls
{
    /// <summary>
    /// 交互逻辑
    /// </summary>
    public partial class AlarmClassChoose : UserControl, IWizardContent
    {
        /// <summary>
        /// When null, every class is shown; otherwise ids are compared after a cast to uint, and
        /// showing starts at the first class whose id is in the set (see GetAllCommonCheckBox).
        /// </summary>
        public HashSet<uint> VisibleCommonAlarmClass { get; set; }

        /// <summary>
        /// When false, the common class whose id is -2147483642 gets no checkbox; when true it is
        /// shown like any other.
        /// </summary>
        public bool IsShowCashCard { get; set; }

        /// <summary>
        /// Maps alarm level to a map of class id to its checkbox; the card cash results live under
        /// level key -1, which SaveSelectedAlarmClass uses to tell them apart from common classes.
        /// Only the first set of checkboxes built for a level is stored.
        /// </summary>
        public Dictionary<int, Dictionary<int, CheckBox>> CommCheckBox = new Dictionary<int, Dictionary<int, CheckBox>>();
        /// <summary>
        /// Maps a custom-class key (the MechineCode carried in ConditionTempClass) to class id and
        /// checkbox; ck_Click1, hl_Click, h2_Click and SaveSelectedAlarmClass read it.
        /// </summary>
        public Dictionary<string, Dictionary<int, CheckBox>> AlarmCondtionCheckBox = new Dictionary<string, Dictionary<int, CheckBox>>();

        /// <summary>
        /// Static, so every instance shares it: level to id to alarm class, emptied and refilled by
        /// SaveAllAlarmList on each GetAllAlarmClass call.
        /// </summary>
        public static Dictionary<Int32, Dictionary<Int32, WelneTro.UiObject.UiAlarmClass>> s_alarmClass = new Dictionary<Int32, Dictionary<Int32, WelneTro.UiObject.UiAlarmClass>>();

        /// <summary>
        /// Static map from key to id to class; GetAllCustomCheckBox builds one expander per key
        /// from it.
        /// </summary>
        public static Dictionary<string, Dictionary<Int32, WelneTro.UiObject.UiAlarmClass>> s_alarmCustomClass = new Dictionary<string, Dictionary<Int32, WelneTro.UiObject.UiAlarmClass>>();

        /// <summary>
        /// Not cleared anywhere in this class, so card cash entries added by an earlier instance
        /// remain and are shown again by GenerateCardCashResultCheckBox.
        /// </summary>
        public static Dictionary<Int32, CardCashResultModel> s_cardCashResult = new Dictionary<Int32, CardCashResultModel>();

        /// <summary>
        /// Localized link texts; GetHyperlink compares link text against ChooseAllText to pick the
        /// handler, so these must be set before any link is built.
        /// </summary>
        String ChooseAllText = "";
        String ChoolseAllNotText = "";

        /// <summary>
        /// Clears the two shared class maps so boxes built by this instance are not mixed with
        /// classes left by an earlier one; s_cardCashResult is left as it is.
        /// </summary>
        public AlarmClassChoose()
        {
            InitializeComponent();

            if (s_alarmClass.Count != 0)
            {
                s_alarmClass.Clear();
            }
            if (s_alarmCustomClass.Count != 0)
            {
                s_alarmCustomClass.Clear();
            }

            ChooseAllText = WelneTro.Utility.MultiLanguage.Services.Text.GetText("AlarmClassChoose.ChooiceAll", this);
            ChoolseAllNotText = WelneTro.Utility.MultiLanguage.Services.Text.GetText("AlarmClassChoose.ChooiceAllNot", this);
        }

        /// <summary>
        /// Handles clicks on common alarm-class boxes: it finds the stored box by the tagged
        /// class's level and id and copies the sender's state to it, and that box is normally the
        /// sender itself. Boxes tagged with anything other than a UiAlarmClass, such as the card
        /// cash boxes tagged with CardCashResultModel, fail the null check and are not touched
        /// here.
        /// </summary>
        private void ck_Click(object sender, RoutedEventArgs e)
        {
            UiAlarmClass ac = (sender as CheckBox).Tag as UiAlarmClass;
            if (ac != null)
            {
                CheckBox cb;
                Dictionary<int, CheckBox> children;
                if (CommCheckBox.TryGetValue(ac.Level, out children))
                {
                    if (children != null && children.TryGetValue(ac.Id, out cb))
                    {
                        if (cb != null)
                        {
                            cb.IsChecked = (sender as CheckBox).IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tag object for custom-class boxes: it pairs the AlarmCondtionCheckBox key with the
        /// class, so ck_Click1 can find the box by key and id.
        /// </summary>
        class ConditionTempClass
        {
            public String MechineCode { get; set; }
            public UiAlarmClass AlarmClass { get; set; }
        }

        /// <summary>
        /// Same state copy as ck_Click, but looked up in AlarmCondtionCheckBox by the tag's
        /// MechineCode and the class id.
        /// </summary>
        private void ck_Click1(object sender, RoutedEventArgs e)
        {
            ConditionTempClass conditionTemp = (sender as CheckBox).Tag as ConditionTempClass;
            if (conditionTemp != null)
            {
                CheckBox cb;
                Dictionary<int, CheckBox> children;
                if (AlarmCondtionCheckBox.TryGetValue(conditionTemp.MechineCode, out children))
                {
                    if (children != null && children.TryGetValue(conditionTemp.AlarmClass.Id, out cb))
                    {
                        if (cb != null)
                        {
                            cb.IsChecked = (sender as CheckBox).IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a link whose Tag is the group key, either an int level or a string key; link text
        /// equal to ChooseAllText wires hl_Click (check all), and any other text wires h2_Click
        /// (uncheck all).
        /// </summary>
        Hyperlink GetHyperlink(string text, object tag)
        {
            Run run = new Run(text);
            Hyperlink hyperlink = new Hyperlink(run);
            hyperlink.Tag = tag;
            if (text == ChooseAllText)
            {
                hyperlink.Click += new RoutedEventHandler(hl_Click);
            }
            else
            {
                hyperlink.Click += new RoutedEventHandler(h2_Click);
            }            
            return hyperlink;
        }

        /// <summary>
        /// Checks every box of one group. The tag is turned into text and then into an int: a level
        /// of 2 gives "2" and then 2, so the CommCheckBox group is used; a key such as "M01" makes
        /// Convert.ToInt32 throw, so serverid becomes "M01" and the AlarmCondtionCheckBox group is
        /// used.
        /// </summary>
        private void hl_Click(object sender, RoutedEventArgs e)
        {
            object tag = (sender as Hyperlink).Tag;
            int level = 0;
            string serverid = "";
            try
            {
                level = Convert.ToInt32(tag.ToString());
            }
            catch (Exception)
            {
                serverid = tag.ToString();
            }
            // An empty serverid means the tag converted to a level.
            if (serverid == "")
            {
                Dictionary<int, CheckBox> children;
                if (CommCheckBox.TryGetValue(level, out children))
                {
                    if (children != null)
                    {
                        foreach (CheckBox cb in children.Values)
                        {
                            cb.IsChecked = true;
                        }
                    }
                }
            }
            else
            {
                Dictionary<int, CheckBox> children;
                if (AlarmCondtionCheckBox.TryGetValue(serverid, out children))
                {
                    if (children != null)
                    {
                        foreach (CheckBox cb in children.Values)
                        {
                            cb.IsChecked = true;
                        }
                    }
                }
            }
            
        }
        /// <summary>
        /// Mirror of hl_Click that unchecks every box of the tagged group, with the same
        /// int-or-string tag rule.
        /// </summary>
        private void h2_Click(object sender, RoutedEventArgs e)
        {
            object tag = (sender as Hyperlink).Tag;
            int level = 0;
            string serverid = "";
            try
            {
                level = Convert.ToInt32(tag.ToString());
            }
            catch (Exception)
            {
                serverid = tag.ToString();
            }
            if (serverid == "")
            {
                Dictionary<int, CheckBox> children;
                if (CommCheckBox.TryGetValue(level, out children))
                {
                    if (children != null)
                    {
                        foreach (CheckBox cb in children.Values)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
            else
            {
                Dictionary<int, CheckBox> children;
                if (AlarmCondtionCheckBox.TryGetValue(serverid, out children))
                {
                    if (children != null)
                    {
                        foreach (CheckBox cb in children.Values)
                        {
                            cb.IsChecked = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the panel with states from the saved file: it groups the list, optionally fills
        /// s_cardCashResult, then builds the common expanders (card cash first, then one per level)
        /// and the custom expanders. The common expanders are only built when the list gave at
        /// least one class.
        /// </summary>
        public void GetAllAlarmClass(List<UiAlarmClass> listAlarmClass, String mechineCode, UiServerTcpCommunication communicator, bool isNeedCashCardResult = false)
        {
            SaveAllAlarmList(listAlarmClass, mechineCode, communicator);
           
            // Card cash models are only created when asked, but GetAllCommonCheckBox builds their
            // expander from whatever s_cardCashResult holds, including entries from earlier calls.
            if (isNeedCashCardResult)
            {
                //产生CardCash类型的介绍
                GenerateCardCashResult();
            }
            if (s_alarmClass.Count != 0)
            {
                GetAllCommonCheckBox();
            }
            if (s_alarmCustomClass.Count != 0)
            {
                GetAllCustomCheckBox(communicator, mechineCode);
            }
            
        }
        
        /// <summary>
        /// Builds the common expanders with states taken from a filter map instead of the saved
        /// file, and adds no card cash expander. With a null filter no common expanders are built.
        /// </summary>
        public void GetAllAlarmClass(List<UiAlarmClass> listAlarmClass, Dictionary<AlarmLevel, Dictionary<int, bool>> dicSystemAlarmFilter, String mechineCode, UiServerTcpCommunication communicator)
        {
            SaveAllAlarmList(listAlarmClass, mechineCode, communicator);
            
            if (s_alarmClass.Count != 0 && dicSystemAlarmFilter != null)
            {
                Dictionary<Int32, bool> childrenfilter;

                // Flattens the filter to the ids marked true on any level, e.g. {Critical:{4:true,
                // 5:false}, Information:{9:true}} gives {4, 9}. GetAllCommonCheckBox matches by id
                // alone, so an id marked true at one level checks that id at every level.
                HashSet<Int32> alarmClassIdHashSet = new HashSet<Int32>();
                foreach (KeyValuePair<AlarmLevel, Dictionary<Int32, bool>> kv in dicSystemAlarmFilter)
                {
                    childrenfilter = kv.Value;
                    foreach (KeyValuePair<Int32, bool> kvCheckFilter in childrenfilter)
                    {
                        if (kvCheckFilter.Value)
                        {
                            alarmClassIdHashSet.Add(kvCheckFilter.Key);
                        }
                    }
                }

                GetAllCommonCheckBox(alarmClassIdHashSet);
            }
            if (s_alarmCustomClass.Count != 0)
            {
                GetAllCustomCheckBox(communicator, mechineCode);
            }

            
        }

        /// <summary>
        /// 保存所有的报警类型
        /// </summary>
        /// <param name="obj"></param>
        private void SaveAllAlarmList(List<UiAlarmClass> obj,String mechineCode, UiServerTcpCommunication communicator)
        {
            // Both shared maps are emptied first, so each call replaces what the previous call
            // built; only s_alarmClass is refilled below.
            s_alarmCustomClass.Clear();
            s_alarmClass.Clear();
            Dictionary<Int32, UiAlarmClass> children = null;
            // Groups by level, then id; a repeated level and id keeps the first class, e.g. two
            // entries with Level 1 and Id 7 leave only the first in s_alarmClass[1][7].
            foreach (UiAlarmClass ac in obj)
            {
                UiAlarmClass child;
                if (!s_alarmClass.TryGetValue(ac.Level, out children))
                {
                    children = new Dictionary<Int32, UiAlarmClass>();
                    children.Add(ac.Id, ac);
                    s_alarmClass.Add(ac.Level, children);
                }
                else if (!children.TryGetValue(ac.Id, out child))
                {
                    children.Add(ac.Id, ac);
                }
            }
        }

        /// <summary>
        /// 生成CommonCheckBox
        /// </summary>
        private void GetAllCommonCheckBox()
        {
           
            // Selections from the saved file: common class ids and card cash keys.
            HashSet<Int32> alarmClassIdHashSet = new HashSet<Int32>();
            HashSet<Int32> bruchCardHashSet = new HashSet<Int32>();
            // Any exception while reading or parsing, such as from a malformed file, is swallowed
            // and leaves the sets with what was added so far, so the remaining boxes just start
            // unchecked.
            try
            {
                String alarmCsidStr = ReadSelectedAlarmClass("AlarmCommClass", "");
                String brushCardStr = ReadSelectedAlarmClass("CardCashResult", "");
                // Split, then parse: "5,,x,12" gives {5, 12}, with empty and non-numeric parts
                // dropped.
                String[] commClassids = alarmCsidStr.Split(new char[1] { ',' });
                String[] cardCashResultStr = brushCardStr.Split(new char[1] { ',' });

                Int32 commClassid;

                foreach (String cid in commClassids)
                {
                    if (!String.IsNullOrEmpty(cid))
                    {
                        if (Int32.TryParse(cid, out commClassid))
                        {
                            alarmClassIdHashSet.Add(commClassid);
                        }
                    }
                }
                Int32 cardCash;
                // Empty parts are not skipped first here, but TryParse rejects them just the same.
                foreach (String brushCard in cardCashResultStr)
                {
                    if (Int32.TryParse(brushCard, out cardCash))
                    {
                        bruchCardHashSet.Add(cardCash);
                    }
                }
            }
            catch (Exception)
            {
            }
          
            // 产生cardcash类型的
            GenerateCardCashResultCheckBox(bruchCardHashSet);
          
            // Running after GenerateCardCashResultCheckBox places the level expanders below the
            // card cash one in spAlarmClass.
            GetAllCommonCheckBox(alarmClassIdHashSet);
        }

        /// <summary>
        /// Builds one expander per level in s_alarmClass, each with a two-column grid of boxes plus
        /// check-all and uncheck-all links, and records the boxes in CommCheckBox; a box starts
        /// checked when its id is in selectedAlarmClass.
        /// </summary>
        private void GetAllCommonCheckBox(HashSet<Int32> selectedAlarmClass)
        {
            // The flag is set once for the whole call and never reset per level: with a null
            // VisibleCommonAlarmClass it starts true, otherwise it turns true at the first class
            // whose id is in the set, and every class after it, in this level and later ones, is
            // shown too. With the set {7} and ids 3, 7, 9 in that order, 3 is skipped and 7 and 9
            // are shown.
            bool hasVisibleCommon = false;
            if (this.VisibleCommonAlarmClass == null)
            {
                hasVisibleCommon = true;
            }
            foreach (int level in s_alarmClass.Keys)
            {
                Dictionary<Int32, CheckBox> children = new Dictionary<Int32, CheckBox>();

                Expander expander = new Expander();
                expander.IsExpanded = true;
                expander.Margin = new Thickness(5);
                StackPanel sp = new StackPanel();
                expander.Content = sp;
                
                // Levels outside the four named values get the Information header text.
                switch ((AlarmLevel)level)
                {
                    case AlarmLevel.Information:
                        expander.Header = Services.GetText(AlarmLevel.Information);
                        break;
                    case AlarmLevel.Waring:
                        expander.Header = Services.GetText(AlarmLevel.Waring);
                        break;
                    case AlarmLevel.Critical:
                        expander.Header = Services.GetText(AlarmLevel.Critical);
                        break;
                    case AlarmLevel.Self:
                        expander.Header = Services.GetText(AlarmLevel.Self);
                        break;
                    default:
                        expander.Header = Services.GetText(AlarmLevel.Information);
                        break;
                }

                var acs = s_alarmClass[level];
                Grid grid = new Grid();
                int rowlength = 1;
                int columnlength = 2;
                int index_column = 0;
                int index_row = 0;
                // One row more than half the count: 5 classes give 5/2+1 = 3 rows and fill cells
                // (0,0), (0,1), (1,0), (1,1), (2,0); 4 classes also give 3 rows, with the last
                // left empty. Classes that end up hidden still count toward the rows.
                rowlength = acs.Values.Count / columnlength + 1;
                for (int i = 0; i < rowlength; i++)
                {
                    grid.RowDefinitions.Add(new RowDefinition());
                }
                for (int i = 0; i < columnlength; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition());
                }
                foreach (UiAlarmClass ac in acs.Values)
                {
                    if (!hasVisibleCommon)
                    {
                        if (VisibleCommonAlarmClass.Contains((UInt32)ac.Id))
                        {
                            hasVisibleCommon = true;
                        }
                    }
                    if (hasVisibleCommon)
                    {
                        // The class with id -2147483642 is left out unless IsShowCashCard is true.
                        if (IsShowCashCard || (ac.Id != -2147483642))
                        {
                            string tip = ac.FullName;

                            CheckBox ck = new CheckBox();
                            ck.Margin = new Thickness(3);
                            ck.IsChecked = selectedAlarmClass.Contains(ac.Id);
                            ck.Click += new RoutedEventHandler(ck_Click);
                            ck.Tag = ac;


                            TextBlock tb = new TextBlock();
                            tb.TextWrapping = TextWrapping.Wrap;
                            tb.Text = ac.FullName;
                            ck.Content = tb;
                            
                            children.Add(ac.Id, ck);
                            // When both columns of the current row are used, placement moves to
                            // column 0 of the next row.
                            if (index_column == columnlength)
                            {
                                index_row++;
                                index_column = 0;
                                grid.Children.Add(ck);
                                Grid.SetRow(ck, index_row);
                                Grid.SetColumn(ck, index_column);
                                index_column++;
                            }
                            else
                            {
                                grid.Children.Add(ck);
                                Grid.SetRow(ck, index_row);
                                Grid.SetColumn(ck, index_column);
                                index_column++;
                            }
                        }
                    }
                }
                if (children != null)
                {
                    Dictionary<int, CheckBox> childrenPreview = null;
                    // Only the first group stored for a level is shown: if CommCheckBox already
                    // has that level, this expander and its boxes are dropped and never added to
                    // spAlarmClass.
                    if (!CommCheckBox.TryGetValue(level, out childrenPreview))
                    {
                        spAlarmClass.Children.Add(expander);
                        childrenPreview = new Dictionary<int, CheckBox>();
                        // The same children map the boxes were added to is stored, so the links
                        // and SaveSelectedAlarmClass work on these exact checkboxes.
                        CommCheckBox.Add(level, children);
                        StackPanel sp1 = new StackPanel();

                        WrapPanel wp1 = new WrapPanel();
                        TextBlock tb1 = new TextBlock();
                        TextBlock tb2 = new TextBlock();
                        tb1.Margin = new Thickness(5);
                        tb2.Margin = new Thickness(5);
                        wp1.Children.Add(tb1);
                        wp1.Children.Add(tb2);


                        sp1.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        // Links are tagged with the int level, which hl_Click and h2_Click convert
                        // back to find this group.
                        tb1.Inlines.Add(GetHyperlink(ChooseAllText, level));
                        tb2.Inlines.Add(GetHyperlink(ChoolseAllNotText, level));
                        

                        sp1.Children.Add(wp1);
                       
                        sp.Children.Add(grid);
                        sp.Children.Add(sp1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one expander per key of s_alarmCustomClass, headed by the communicator's server
        /// address, with boxes laid out four to a row and check-all and uncheck-all links below;
        /// the boxes go into AlarmCondtionCheckBox under the key.
        /// </summary>
        private void GetAllCustomCheckBox(UiServerTcpCommunication communicator, String mechineCode)
        {
            // Same one-way visibility flag as in GetAllCommonCheckBox, carried across all keys.
            bool hasVisibleCommon = false;
            if (this.VisibleCommonAlarmClass == null)
            {
                hasVisibleCommon = true;
            }
            String serverName = communicator.ServerInfo.ServerAddress;
            foreach (var customClass in s_alarmCustomClass)
            {
                String condtion = "";
                // The saved list is read for the mechineCode argument on each pass, not for
                // customClass.Key; with no file or no matching server entry it is empty and every
                // box starts unchecked.
                condtion = ReadSelectedAlarmClass("AlarmConditionClass", mechineCode);

                Dictionary<Int32, CheckBox> children = new Dictionary<Int32, CheckBox>();
                Expander expander = new Expander();
                expander.Margin = new Thickness(5);
                StackPanel serCondition = new StackPanel();
                serCondition.Orientation = System.Windows.Controls.Orientation.Vertical;
                expander.Content = serCondition;
                expander.Header = serverName;
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Vertical;
                WrapPanel wp = new WrapPanel();
                wp.Orientation = Orientation.Horizontal;
                sp.Children.Add(wp);

                
                foreach (UiAlarmClass ac in customClass.Value.Values)
                {
                    ConditionTempClass conditionTemp = new ConditionTempClass();
                    conditionTemp.AlarmClass = ac;
                    conditionTemp.MechineCode = customClass.Key;
                    if (!hasVisibleCommon)
                    {
                        if (VisibleCommonAlarmClass.Contains((UInt32)ac.Id))
                        {
                            hasVisibleCommon = true;
                        }
                    }
                    if (hasVisibleCommon)
                    {
                        string name = ac.FullName;
                        CheckBox ck = new CheckBox();
                        ck.Margin = new Thickness(5);
                        ck.Height = 30;
                        // The stored comma list is split and each id is matched whole.
                        ck.IsChecked = condtion.Split(',').Contains(ac.Id.ToString());
                        ck.Click += new RoutedEventHandler(ck_Click1);
                        ck.Tag = conditionTemp;
                       

                        TextBlock tb = new TextBlock();
                        // A fixed width of 120 with wrapping gives every label in a row the same
                        // width.
                        tb.Width = 120;
                        tb.TextWrapping = TextWrapping.Wrap;
                        tb.Text = ac.FullName;
                        ck.Content = tb;
                        children.Add(ac.Id, ck);
                        // Rows hold four boxes: the fifth opens a new WrapPanel, so 6 boxes give
                        // rows of 4 and 2.
                        if (wp.Children.Count >= 4)
                        {                          
                            wp = new WrapPanel();
                            wp.Children.Add(ck);
                            sp.Children.Add(wp);
                        }
                        else
                        {                          
                            wp.Children.Add(ck);
                        }
                    }
                }
                if (children != null)
                {
                    Dictionary<int, CheckBox> childrenPreview = null;
                    // As with levels, a key already present keeps its first group and this
                    // expander is not shown.
                    if (!AlarmCondtionCheckBox.TryGetValue(customClass.Key, out childrenPreview))
                    {
                        exAlarmCustomClass.Children.Add(expander);
                        childrenPreview = new Dictionary<int, CheckBox>();
                        AlarmCondtionCheckBox.Add(customClass.Key, children);
                        StackPanel sp1 = new StackPanel();
                        sp1.Orientation = Orientation.Horizontal;
                        WrapPanel wp1 = new WrapPanel();
                        TextBlock tb1 = new TextBlock() ;
                        TextBlock tb2 = new TextBlock();
                        tb1.Margin = new Thickness(5);
                        tb2.Margin = new Thickness(5);
                        wp1.Children.Add(tb1);
                        wp1.Children.Add(tb2);
                       
                        // Links are tagged with the string key; a key that is not a number fails
                        // int conversion in the link handlers and so selects the
                        // AlarmCondtionCheckBox group.
                        tb1.Inlines.Add(GetHyperlink(ChooseAllText, customClass.Key));
                        tb2.Inlines.Add(GetHyperlink(ChoolseAllNotText, customClass.Key));
                        sp1.Children.Add(wp1);
                        serCondition.Children.Add(sp);
                        serCondition.Children.Add(sp1);
                    }
                }
            }
            // A single custom expander is opened; with two or more, all stay collapsed.
            if (exAlarmCustomClass.Children.Count == 1)
            {
                Expander ex = exAlarmCustomClass.Children[0] as Expander;
                if (ex != null)
                {
                    ex.IsExpanded = true;
                }
            }


        }

        /// <summary>
        /// Card cash result entry used as the Tag of its checkbox; GenerateCardCashResult gives
        /// every entry Level -1, which puts these boxes under key -1 of CommCheckBox. The box state
        /// comes from the saved keys, not from IsChecked.
        /// </summary>
        public class CardCashResultModel
        {
            public Int32 Level { get; set; }
            public Int32 KeyID { get; set; }
            public String Description { get; set; }
            public bool IsChecked { get; set; }
        }

        /// <summary>
        /// 生成BrushCard值的List
        /// </summary>
        private void GenerateCardCashResult()
        {
            // Copies each entry of the singleton's UiBrushCardResultCollection, key to
            // description, into s_cardCashResult; keys already present keep their earlier model.
            MJDataMultiLanguageServer multiServer = MJDataMultiLanguageServer.Singleton;
            foreach (var kv in multiServer.UiBrushCardResultCollection)
            {
                CardCashResultModel brushCardModel = new CardCashResultModel();                
                brushCardModel.KeyID = kv.Key;
                brushCardModel.Description = kv.Value;
                brushCardModel.IsChecked = false;
                brushCardModel.Level = -1;
                if (!s_cardCashResult.ContainsKey(kv.Key))
                {
                    s_cardCashResult.Add(kv.Key, brushCardModel);
                }
            }
        }

        /// <summary>
        /// 生成CardCashResultCheckBox
        /// </summary>
        /// <param name="bruchCardHashSet"></param>
        private void GenerateCardCashResultCheckBox(HashSet<Int32> bruchCardHashSet)
        {
            // Builds one expander for all card cash results in the same two-column grid as the
            // level expanders; a box starts checked when its KeyID is in bruchCardHashSet. With no
            // entries no expander is added.
            Dictionary<Int32, CheckBox> children = new Dictionary<Int32, CheckBox>();
            Expander expander = new Expander();
            expander.Margin = new Thickness(5);
            StackPanel sp = new StackPanel();
            expander.Content = sp;
            expander.Header = MultiLanguageHelper.GetMultiLanguage("AlarmClassChoose.BrushCardResult", this);

            Grid grid = new Grid();
            int rowlength = 1;
            int columnlength = 2;
            int index_column = 0;
            int index_row = 0;
            // For example, 3 results give 3/2+1 = 2 rows.
            rowlength = s_cardCashResult.Values.Count / columnlength + 1;
            for (int i = 0; i < rowlength; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition());
            }
            for (int i = 0; i < columnlength; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            foreach (CardCashResultModel model in s_cardCashResult.Values)
            {
                Int32 level = model.Level;
                string strTip = model.Description;
                CheckBox ck = new CheckBox();
                ck.Margin = new Thickness(3);
                ck.IsChecked = bruchCardHashSet.Contains(model.KeyID);
                // ck_Click finds no UiAlarmClass in this tag, so a click only toggles the box
                // itself.
                ck.Click += new RoutedEventHandler(ck_Click);
                ck.Tag = model;                

                TextBlock tb = new TextBlock();
                tb.TextWrapping = TextWrapping.Wrap;
                tb.Text = model.Description;
                ck.Content = tb;           
                
                children.Add(model.KeyID, ck);
                if (index_column == columnlength)
                {
                    index_row++;
                    index_column = 0;
                    grid.Children.Add(ck);
                    Grid.SetRow(ck, index_row);
                    Grid.SetColumn(ck, index_column);
                    index_column++;
                }
                else
                {
                    grid.Children.Add(ck);
                    Grid.SetRow(ck, index_row);
                    Grid.SetColumn(ck, index_column);
                    index_column++;
                }



                if (children != null)
                {
                    Dictionary<int, CheckBox> childrenPreview = null;
                    // This check runs inside the loop. For models with Level -1, the first result
                    // finds no key -1, so the expander, grid and links are added and the children
                    // map is stored; later results fail the check but still land in the same grid
                    // and map, so they appear and are saved too. If key -1 already exists, nothing
                    // from this call is shown.
                    if (!CommCheckBox.TryGetValue(level, out childrenPreview))
                    {
                        spAlarmClass.Children.Add(expander);
                        childrenPreview = new Dictionary<int, CheckBox>();
                        CommCheckBox.Add(level, children);
                        StackPanel sp1 = new StackPanel();
                  
                        WrapPanel wp1 = new WrapPanel();
                        TextBlock tb1 = new TextBlock();
                        TextBlock tb2 = new TextBlock();
                        tb1.Margin = new Thickness(5);
                        tb2.Margin = new Thickness(5);
                        wp1.Children.Add(tb1);
                        wp1.Children.Add(tb2);


                        sp1.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        tb1.Inlines.Add(GetHyperlink(ChooseAllText, level));
                        tb2.Inlines.Add(GetHyperlink(ChoolseAllNotText, level));


                        sp1.Children.Add(wp1);

                        sp.Children.Add(grid);
                        sp.Children.Add(sp1);
                    }
                }
            }
        }

        /// <summary>
        /// 保存选中的报警类型
        /// </summary>
        public void SaveSelectedAlarmClass()
        {
            //工作目录
            string folder = string.Format(@"{0}\{1}\Report\Alarm\", UiServices.Path.CachePath, UiServices.Path.WorkStationName);
            //如果目录不存在，那么创建目录
            if (!System.IO.Directory.Exists(folder)) System.IO.Directory.CreateDirectory(folder);
            //获取存储路径
            string saveFileName = System.IO.Path.Combine(folder, "SelectedAlarmClass.xml");

            // The file is rebuilt from scratch on each save with a fixed shape: type 1 holds one
            // condition of common ids, type 2 one condition of card cash keys, and type 3 one
            // server element per custom key with its own condition. ReadSelectedAlarmClass depends
            // on this shape.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?><conditions></conditions>");
            XmlElement root = doc.DocumentElement;

            //循环添加三种类型的结点
            for (int index = 1; index <= 3; index++)
            {
                XmlElement element = doc.CreateElement("type");
                XmlAttribute att = doc.CreateAttribute("value");
                att.Value = index.ToString();
                element.Attributes.Append(att);
                root.AppendChild(element);
                //普通和取卡类型的下面各创建一个节点
                if (index == 1 || index == 2)
                {
                    XmlElement elementChild = doc.CreateElement("condition");
                    element.AppendChild(elementChild);
                }
            }

            String commClassIdStr = "";
            String cardResultStr = "";
            // Boxes under key -1 are card cash results, and every other level goes into the common
            // list. Checked ids are joined by commas in the order the dictionaries enumerate them,
            // e.g. checked 5 and 12 give "5,12".
            foreach (var commClass in CommCheckBox)
            {
                if (commClass.Key != -1)
                {
                    foreach (var children in commClass.Value)
                    {
                        // IsChecked is a nullable bool, so only a definite true counts.
                        if (children.Value.IsChecked == true)
                        {
                            if (!String.IsNullOrEmpty(commClassIdStr))
                            {
                                commClassIdStr += ",";
                            }

                            commClassIdStr += children.Key;
                        }
                    }
                }
                else
                {
                    foreach (var children in commClass.Value)
                    {
                        if (children.Value.IsChecked == true)
                        {
                            if (!String.IsNullOrEmpty(cardResultStr))
                            {
                                cardResultStr += ",";
                            }

                            cardResultStr += children.Key;
                        }
                    }
                }
            }
            foreach (var customClass in AlarmCondtionCheckBox)
            {
                String conditionStr = "";
                XmlElement serverElement = doc.CreateElement("server");
                // root.LastChild is the type 3 element, since the three type elements are the only
                // children of root.
                root.LastChild.AppendChild(serverElement);
                XmlAttribute att = doc.CreateAttribute("serverId");
                XmlElement element = doc.CreateElement("condition");
                serverElement.AppendChild(element);
                att.Value = customClass.Key;
                serverElement.Attributes.Append(att);
                foreach(var children in customClass.Value)
                {
                    if (children.Value.IsChecked == true)
                    {
                        if (conditionStr != String.Empty)
                        {
                            conditionStr += ",";
                        }
                        conditionStr += children.Key;
                    }
                }

                // ChildNodes[0] is the condition added just above, and it gets the joined ids,
                // empty when none are checked.
                serverElement.ChildNodes[0].InnerText = conditionStr;
            }
            if (commClassIdStr != "")
            {
                // FirstChild is type 1 and its only child is its condition; nothing is written
                // when no common box is checked, leaving the element empty.
                root.FirstChild.ChildNodes[0].InnerText = commClassIdStr;
            }
            //存储选中报警cash card类型
            if (!String.IsNullOrEmpty(cardResultStr))
            {
                // In document order the second condition element is the one under type 2, since
                // type 1's comes first and the server conditions follow under type 3.
                doc.GetElementsByTagName("condition")[1].InnerText = cardResultStr;               
            }
            

            // Overwrites any earlier file at the same path.
            doc.Save(saveFileName);
        }
        /// <summary>
        /// 读取选中的报警类型
        /// </summary>
        /// <returns></returns>
        private string ReadSelectedAlarmClass(string alarmInfo, string key)
        {
            // Returns the stored comma list for one section: "AlarmCommClass" gives type 1,
            // "CardCashResult" gives type 2, and "AlarmConditionClass" with a non-empty key gives
            // the server entry whose serverId equals key. A missing file, an unknown section, an
            // empty key or no match gives an empty string. The path matches the one
            // SaveSelectedAlarmClass writes.
            string saveFileName = String.Format(@"{0}\{1}\Report\Alarm\SelectedAlarmClass.xml", UiServices.Path.CachePath, UiServices.Path.WorkStationName);
            if (!System.IO.File.Exists(saveFileName))
            {
                return String.Empty;
            }

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(saveFileName);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (alarmInfo == "AlarmCommClass")
                {
                    if (node.Attributes["value"].InnerText == "1")
                    {
                        return node["condition"].InnerText;
                    }
                }
                else if (alarmInfo == "AlarmConditionClass" && key != "")
                {
                    if (node.Attributes["value"].InnerText == "3")
                    {
                        foreach (XmlNode subNode in node.ChildNodes)
                        {
                            if (subNode.Attributes["serverId"].Value == key)
                            {
                                // The server element's InnerText is the text of its single
                                // condition child.
                                return subNode.InnerText;
                            }
                        }
                    }
                }
                else if (alarmInfo == "CardCashResult")
                {
                    // The null check leaves an empty result when type 2 has no condition child.
                    if (node.Attributes["value"].InnerText == "2" && node["condition"] != null)
                    {
                        return node["condition"].InnerText;
                    }
                }
            }

            return String.Empty;
        }

        #region interface implement

        /// <summary>
        /// Always lets the wizard move onto this page; initiator is not read.
        /// </summary>
        public bool EnterPage(object initiator)
        {
            return true;
        }

        /// <summary>
        /// Always lets the wizard leave this page; nothing is passed to dataAccepter.
        /// </summary>
        public bool ExitPage(object dataAccepter)
        {
            return true;
        }

        public Uri IconPath { get; set; }

        public String WizardContentDescription { get; set; }

        public String WizardContentTitle { get; set; }

        #endregion interface implement

    }
}
