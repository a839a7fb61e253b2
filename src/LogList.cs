/*
 * Shows log entries from the log service in a ListView, filtered by flag and by history mark. At
 * initialization it reads DefaultTypes, loads the newest stored entries of those flags and
 * subscribes to live items. It then binds ItemsSource to a filtered default collection view over
 * LogCollection. Live items are queued to the dispatcher, inserted at the front and trimmed in
 * batches, and entries past the current window are marked as history. DisplayedTypes is shared by
 * the filter, the Show properties and the context menu, and every change goes through Refresh to
 * reapply the filter. Double-clicking an entry opens a detail dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Bravevia.Phoenix.Localization;
using Bravevia.Phoenix.LogService;

namespace Startup
{
    public class LogList : ListView
    {
        #region Properties
        /// <summary>
        /// Ordered newest first: the startup query sorts by ID descending and AddLog inserts at
        /// index 0, so a higher index means an older entry.
        /// </summary>
        private List<LogElement> LogCollection { get; set; }

        /// <summary>
        /// Trimming starts only once the collection exceeds LogLimit + OverflowLimit (2400), then
        /// cuts it back to 2000, so entries are removed in batches rather than on every item.
        /// </summary>
        private const int LogLimit = 2000;
        private const int OverflowLimit = 400;
        /// <summary>
        /// CheckCount acts once 600 entries (500 + 100) are visible and marks entries from visible
        /// position 500 onward as history, which leaves about 500 current entries on screen.
        /// </summary>
        private const int CurrentLimit = 500;
        private const int CurrentOverflowLimit = 100;
        /// <summary>
        /// Stays null until DoBinding runs, which Refresh checks for.
        /// </summary>
        ICollectionView view;

        /// <summary>
        /// Compared exactly, and case-sensitively, with LogElement.Flag; the same strings make up
        /// the comma lists passed to ExchangedFilter and CheckingTypes.
        /// </summary>
        private const string informationFlag = "Information";
        private const string warnFlag = "Warning";
        private const string errorFlag = "Error";

        bool showHistory = false;
        /// <summary>
        /// Setting the same value does nothing. Turning history off reapplies the filter and then
        /// runs CheckCount, so an oversized current window is marked down again.
        /// </summary>
        public bool IsShowHistory
        {
            get { return showHistory; }
            set
            {
                if (value == showHistory)
                {
                    return;
                }
                showHistory = value;

                Refresh();
                if (!showHistory)
                {
                    CheckCount();
                }
            }
        }

        /// <summary>
        /// Comma-separated flag list, read once in OnInitialized to seed DisplayedTypes and
        /// defaultCollection. The Show setters later overwrite it with the current DisplayedTypes
        /// joined by commas. Changing it after initialization therefore reports the filter but does
        /// not reseed it.
        /// </summary>
        public static readonly DependencyProperty DefaultTypesProperty = DependencyProperty.Register("DefaultTypes", typeof(string), typeof(LogView));

        public string DefaultTypes
        {
            get { return (string)this.GetValue(DefaultTypesProperty); }
            set { this.SetValue(DefaultTypesProperty, value); }
        }

        /// <summary>
        /// Built in OnInitialized and attached to the view by DoBinding.
        /// </summary>
        Predicate<object> ViewFilter { get; set; }

        /// <summary>
        /// Flags shown right now; it may be empty, in which case the filter hides every entry.
        /// </summary>
        Collection<string> DisplayedTypes { get; set; }

        Collection<string> defaultCollection { get; set; }

        public static readonly DependencyProperty LogDetailWindowStyleProperty = DependencyProperty.Register("LogDetailWindowStyle", typeof(Style), typeof(LogView),
                new UIPropertyMetadata(null, null));

        public Style LogDetailWindowStyle
        {
            get { return (Style)this.GetValue(LogDetailWindowStyleProperty); }
            set { this.SetValue(LogDetailWindowStyleProperty, value); }
        }
        /// <summary>
        /// Write-only trigger. False is ignored; true marks the current entries as history and
        /// refreshes.
        /// </summary>
        public bool Clean
        {
            set
            {
                if (!value)
                {
                    return;
                }
                // Refresh is needed here because IsShowHistory, set inside CleanItems, returns
                // without refreshing when history was already off.
                CleanItems();
                Refresh();
            }
        }

        /// <summary>
        /// Adding a flag that is already present returns early without touching DefaultTypes or
        /// refreshing. Removing always rewrites DefaultTypes and refreshes, even when the flag was
        /// absent.
        /// </summary>
        public bool IsShowInformation
        {
            get
            {
                if (DisplayedTypes.Contains(informationFlag))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    if (DisplayedTypes.Contains(informationFlag))
                    {
                        return;
                    }
                    DisplayedTypes.Add(informationFlag);
                }
                else
                {
                    if (DisplayedTypes.Contains(informationFlag))
                    {
                        DisplayedTypes.Remove(informationFlag);
                    }
                }
                DefaultTypes = string.Join(",", DisplayedTypes);
                Refresh();
            }
        }

        public bool IsShowWarning
        {
            get
            {
                if (DisplayedTypes.Contains(warnFlag))
                {
                    return true;
                }
                return false;
            }

            set
            {
                if (value)
                {
                    if (DisplayedTypes.Contains(warnFlag))
                    {
                        return;
                    }
                    DisplayedTypes.Add(warnFlag);
                }
                else
                {
                    if (DisplayedTypes.Contains(warnFlag))
                    {
                        DisplayedTypes.Remove(warnFlag);
                    }
                }
                DefaultTypes = string.Join(",", DisplayedTypes);
                Refresh();
            }
        }

        public bool IsShowError
        {
            get
            {
                if (DisplayedTypes.Contains(errorFlag))
                {
                    return true;
                }
                return false;
            }

            set
            {
                if (value)
                {
                    if (DisplayedTypes.Contains(errorFlag))
                    {
                        return;
                    }
                    DisplayedTypes.Add(errorFlag);
                }
                else
                {
                    if (DisplayedTypes.Contains(errorFlag))
                    {
                        DisplayedTypes.Remove(errorFlag);
                    }
                }
                DefaultTypes = string.Join(",", DisplayedTypes);
                Refresh();
            }
        }

        /// <summary>
        /// The getter is true only when all three flags are displayed. The setter edits
        /// DisplayedTypes directly and then also goes through each per-flag setter, so the filter
        /// may be refreshed several times in one set.
        /// </summary>
        public bool IsShowAll
        {
            get
            {
                if (IsShowInformation && IsShowWarning && IsShowError)
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (value)
                {
                    if (!DisplayedTypes.Contains(errorFlag))
                    {
                        DisplayedTypes.Add(errorFlag);
                    }

                    if (!DisplayedTypes.Contains(warnFlag))
                    {
                        DisplayedTypes.Add(warnFlag);
                    }
                    if (!DisplayedTypes.Contains(errorFlag))
                    {
                        DisplayedTypes.Add(errorFlag);
                    }
                    IsShowWarning = true;
                    IsShowError = true;
                    IsShowInformation = true;
                }
                else
                {
                    if (DisplayedTypes.Contains(errorFlag))
                    {
                        DisplayedTypes.Remove(errorFlag);
                    }

                    if (DisplayedTypes.Contains(informationFlag))
                    {
                        DisplayedTypes.Remove(informationFlag);
                    }

                    if (DisplayedTypes.Contains(warnFlag))
                    {
                        DisplayedTypes.Remove(warnFlag);
                    }

                    IsShowWarning = false;
                    IsShowError = false;
                    IsShowInformation = false;
                }

                DefaultTypes = string.Join(",", DisplayedTypes);
                Refresh();
            }
        }

        /// <summary>
        /// Must be set before IsShown is read; the context-menu handlers set it each time they read
        /// IsShown.
        /// </summary>
        public string CheckingTypes { get; set; }
        public bool IsShown
        {
            get
            {
                // True only when every type in the comma list is displayed; a null, empty or
                // whitespace list gives false.
                return IsContained(CheckingTypes);
            }
        }

        /// <summary>
        /// Works as a toggle. Suppose DisplayedTypes is {Information, Error} and the value is
        /// "Information,Warning,Error". Warning is missing, so it is added and all three are shown.
        /// Setting the same value again finds all three present and removes them all. Null or
        /// whitespace values are ignored.
        /// </summary>
        public string ExchangedFilter
        {
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                ChangeFilter(value);
                Refresh();
                DefaultTypes = string.Join(",", DisplayedTypes);
            }
        }

        /// <summary>
        /// Read only in OnInitialized, so it must be set before initialization for the default menu
        /// to be built.
        /// </summary>
        public bool IsUseDefaultContextMenu { get; set; }

        /// <summary>
        /// Scratch list refilled by SetTargetTypes. CheckTypes, AddTypes and RemoveTypes read
        /// whatever the last call stored, so SetTargetTypes must run first.
        /// </summary>
        List<string> TargetTypes = null;

        void SetTargetTypes(string types)
        {
            if (TargetTypes == null)
            {
                TargetTypes = new List<string>();
            }
            TargetTypes.Clear();
            // Parts are trimmed but empty ones are kept: "Error," yields "Error" and "".
            string[] typeArr = types.Split(',');
            foreach (string str in typeArr)
            {
                string s = str.Trim();
                TargetTypes.Add(s);
            }
        }


        /// <summary>
        /// Walks from the newest entry and marks each as history until it reaches one that is
        /// already marked, leaving older entries as they are. It then hides history and calls the
        /// log service's SetHistoryID.
        /// </summary>
        public void CleanItems()
        {
            LogElement logElement = null;
            for (int i = 0; i < LogCollection.Count; i++)
            {
                logElement = LogCollection[i];

                if (logElement.IsHistoryLog)
                {
                    break;
                }
                else
                {
                    logElement.IsHistoryLog = true;
                }
            }

            IsShowHistory = false;

            Bravevia.Phoenix.LogService.Log.SetHistoryID();
        }



        /// <summary>
        /// Overwrites TargetTypes as a side effect.
        /// </summary>
        public bool IsContained(string types)
        {
            if (string.IsNullOrWhiteSpace(types))
            {
                return false;
            }
            SetTargetTypes(types);
            return CheckTypes();
        }

        /// <summary>
        /// Returns true only if every entry of TargetTypes is in DisplayedTypes.
        /// </summary>
        bool CheckTypes()
        {
            foreach (string type in TargetTypes)
            {
                if (!DisplayedTypes.Contains(type))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// If every listed type is already displayed, all of them are removed; otherwise only the
        /// missing ones are added.
        /// </summary>
        public void ChangeFilter(string types)
        {
            SetTargetTypes(types);
            if (CheckTypes())
            {
                RemoveTypes(types);
            }
            else
            {
                AddTypes(types);
            }
        }

        void AddTypes(string types)
        {
            foreach (string type in TargetTypes)
            {
                if (!DisplayedTypes.Contains(type))
                {
                    DisplayedTypes.Add(type);
                }
            }
        }

        void RemoveTypes(string types)
        {
            foreach (string type in TargetTypes)
            {
                // A loop rather than one Remove call, because Collection<string> allows duplicates
                // and Remove drops only the first match.
                while (DisplayedTypes.Contains(type))
                {
                    DisplayedTypes.Remove(type);
                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// The collections are created here so the Show properties and IsShown work before
        /// OnInitialized.
        /// </summary>
        public LogList()
        {
            CheckingTypes = string.Empty;
            LogCollection = new List<LogElement>();
            DisplayedTypes = new Collection<string>();
            defaultCollection = new Collection<string>();

            this.MouseDoubleClick += delegate(object s, MouseButtonEventArgs e)
            {
                ShowDetail();
            };
        }

        #endregion

        #region privateMethods
        /// <summary>
        /// Each item carries its ContextMenuItemType in Tag. mi_Click and mi_Loaded switch on that
        /// tag to act and to set the check mark.
        /// </summary>
        private void CreateDefaultContextMenu()
        {
            ContextMenu = new ContextMenu();

            MenuItem clearMenuItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ClearLog", "清除日志"), ContextMenuItemType.Clear);
            MenuItem showMessageItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ShowMessage", "显示信息"), ContextMenuItemType.ShowInformation);
            MenuItem showWarningItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ShowWarning", "显示警告"), ContextMenuItemType.ShowWarning);
            MenuItem showErrorItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ShowError", "显示错误"), ContextMenuItemType.ShowError);
            MenuItem showHistoryItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ShowHistoryLog", "显示过往日志"), ContextMenuItemType.ShowHistory);
            MenuItem showAllItem = CreateMenuItem(Localizer.LS("Startup.Xaml_ShowAllLog", "显示所有日志"), ContextMenuItemType.ShowAll);

            ContextMenu.Items.Add(clearMenuItem);
            ContextMenu.Items.Add(showMessageItem);
            ContextMenu.Items.Add(showWarningItem);
            ContextMenu.Items.Add(showErrorItem);
            ContextMenu.Items.Add(showHistoryItem);
            ContextMenu.Items.Add(showAllItem);

        }

        private MenuItem CreateMenuItem(string header, ContextMenuItemType t)
        {
            MenuItem mi = new MenuItem { Header = header };
            mi.Click += mi_Click;
            mi.Loaded += mi_Loaded;
            mi.Tag = t;
            return mi;
        }

        /// <summary>
        /// Resets the check mark from the current state whenever an item loads, because the filter
        /// may have changed through the properties since the menu was last shown. This also
        /// overwrites CheckingTypes.
        /// </summary>
        void mi_Loaded(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi.Tag == null)
            {
                return;
            }

            ContextMenuItemType t = (ContextMenuItemType)mi.Tag;

            switch (t)
            {
                case ContextMenuItemType.Clear:
                    mi.IsChecked = false;
                    break;
                case ContextMenuItemType.ShowError:
                    this.CheckingTypes = errorFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowHistory:
                    if (IsShowHistory)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowInformation:
                    this.CheckingTypes = informationFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowWarning:
                    this.CheckingTypes = warnFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowAll:
                    this.CheckingTypes = "Information,Warning,Error";
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                default:
                    break;
            }


        }



        /// <summary>
        /// For the Show items, the filter is toggled through ExchangedFilter and the check mark is
        /// then read back through IsShown. For example, ShowAll with only Error displayed adds
        /// Information and Warning and ends up checked.
        /// </summary>
        void mi_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;

            switch ((ContextMenuItemType)mi.Tag)
            {
                case ContextMenuItemType.Clear:
                    Clean = true;
                    break;
                case ContextMenuItemType.ShowError:
                    ExchangedFilter = errorFlag;
                    this.CheckingTypes = errorFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowHistory:
                    // The setter refreshes, and when history is turned off it also re-marks
                    // overflow through CheckCount.
                    IsShowHistory = !IsShowHistory;

                    if (IsShowHistory)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowInformation:
                    ExchangedFilter = informationFlag;
                    this.CheckingTypes = informationFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowWarning:
                    ExchangedFilter = warnFlag;
                    this.CheckingTypes = warnFlag;
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                case ContextMenuItemType.ShowAll:
                    ExchangedFilter = "Information,Warning,Error";
                    this.CheckingTypes = "Information,Warning,Error";
                    if (IsShown)
                    {
                        mi.IsChecked = true;
                    }
                    else
                    {
                        mi.IsChecked = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens a modal detail dialog only for a selected LogElement. The dialog is owned by the
        /// hosting window when there is one. It uses LogDetailWindowStyle if set, and otherwise a
        /// plain light background.
        /// </summary>
        void ShowDetail()
        {
            object selectItem = SelectedItem;
            if (selectItem != null)
            {
                LogElement le = selectItem as LogElement;
                if (le == null)
                {
                    return;
                }
                Window win = Window.GetWindow(this);
                LogDetail ld = new LogDetail();
                if (win != null)
                {
                    ld.Owner = win;
                }
                if (LogDetailWindowStyle != null)
                {
                    ld.Style = LogDetailWindowStyle;
                }
                else
                {
                    ld.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF0F0F0"));
                }
                ld.Icon = Application.Current.MainWindow.Icon;
                ld.txtTime.Text = le.CreateTime;
                ld.txtFlag.Text = le.Flag;
                ld.txtType.Text = le.Type.ToString();
                ld.txtContent.Text = le.Text;
                ld.txtSource.Text = le.Source;
                ld.ShowDialog();
            }
        }
        #endregion

        #region OverrideMethods 初始化Log数据InitLogCollection
        /// <summary>
        /// The order matters. DisplayedTypes must be filled before InitLogCollection builds its
        /// query from it. ViewFilter must exist before DoBinding attaches it. The binding must be
        /// in place before CheckCount reads Items.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Reading the default metadata of IsInDesignModeProperty detects the designer, so no
            // log query or subscription runs there.
            if ((bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue)
            {
                return;
            }

            // Without DefaultTypes nothing is loaded, subscribed or bound, so view stays null and
            // Refresh skips it.
            if (DefaultTypes == null)
            {
                return;
            }

            string[] types = DefaultTypes.Split(',');

            foreach (string str in types)
            {
                string s = str.Trim();
                DisplayedTypes.Add(s);
                // defaultCollection keeps the initial types and decides which live log items are
                // accepted, while DisplayedTypes only decides what is currently shown.
                defaultCollection.Add(s);
            }

            // Hides anything that is not a LogElement and, while history is off, any entry marked
            // history. Otherwise an entry is shown only when its Flag is exactly one of
            // DisplayedTypes.
            ViewFilter = item =>
            {
                LogElement le = item as LogElement;
                if (le == null)
                {
                    return false;
                }

                if (!IsShowHistory && le.IsHistoryLog)
                {
                    return false;
                }

                if (DisplayedTypes.Contains(le.Flag))
                {
                    return true;
                }

                return false;
            };



            // Live items arrive through ReceiveLog from here on, in addition to the stored entries
            // loaded below.
            Log.LogItemCallBack += ReceiveLog;
            // The log service lets go of the list when the window that hosts it closes.
            this.Loaded += (s, args) =>
            {
                Window window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Closed += (sender, a) => Log.LogItemCallBack -= ReceiveLog;
                }
            };

            InitLogCollection();


            if (IsUseDefaultContextMenu)
            {
                CreateDefaultContextMenu();
            }
            DoBinding();
            CheckCount();
        }


        /// <summary>
        /// Builds a WHERE clause that ORs one Flag comparison per displayed type, then loads the
        /// newest LogLimit rows. With only "Error" displayed, the query is select * from Log where
        /// Flag = 'Error' order by ID desc limit 2000.
        /// </summary>
        private void InitLogCollection()
        {
            string sqlStr = string.Empty;
            foreach (var str in DisplayedTypes)
            {
                // Single quotes are doubled, as SQL string literals require: a'b becomes a''b.
                string escaped = str == null ? str : str.Replace("'", "''");
                if (string.IsNullOrWhiteSpace(sqlStr))
                {
                    sqlStr = sqlStr + "Flag = '" + escaped + "'";
                }
                else
                {
                    sqlStr = sqlStr + "or Flag = '" + escaped + "'";
                }
            }

            foreach (var item in Log.Query(string.Format("select * from Log where {0} order by ID desc limit {1} ", sqlStr, LogLimit)))
            {
                LogCollection.Add(new LogElement(item));
            }
        }



        /// <summary>
        /// The view is the default view for LogCollection. A List&lt;T&gt; raises no change
        /// notifications, so additions only appear after Refresh, which is why AddLog refreshes
        /// after every insert.
        /// </summary>
        private void DoBinding()
        {
            view = CollectionViewSource.GetDefaultView(LogCollection);
            view.Filter = ViewFilter;

            Binding bind = new Binding();
            bind.Source = view;
            BindingOperations.SetBinding(this, ItemsSourceProperty, bind);
        }

        /// <summary>
        /// Receives a log item from the log service and queues it for display on the UI thread.
        /// </summary>
        /// <param name="item"></param>
        private void ReceiveLog(LogItem item)
        {
            Application.Current.Dispatcher.BeginInvoke(new SendOrPostCallback(AddLog), item);
        }

        /// <summary>
        /// Runs on the dispatcher thread. Items whose flag was not in the initial DefaultTypes are
        /// dropped, even if that type is switched on later through the menu.
        /// </summary>
        private void AddLog(object item)
        {
            LogItem logItem = (LogItem)item;
            if (!defaultCollection.Contains(logItem.Flag))
            {
                return;
            }

            LogCollection.Insert(0, new LogElement(logItem));

            // At 2401 entries the loop runs 401 times and removes the oldest entries beyond index
            // 1999. Each RemoveAt(LogLimit) takes the next oldest as later entries shift down.
            if (LogCollection.Count > (LogLimit + OverflowLimit))
            {
                while (LogCollection.Count > LogLimit)
                {
                    LogCollection.RemoveAt(LogLimit);
                }
            }

            CheckCount();

            Refresh();
        }

        /// <summary>
        /// Reads Items, the filtered view, so it only acts after DoBinding. When history is hidden
        /// and at least 600 entries are visible, it finds the entry at visible position 500 in
        /// LogCollection. It marks that entry and each older one as history, stopping at the first
        /// entry already marked or at the end.
        /// </summary>
        private void CheckCount()
        {
            if (!IsShowHistory && this.Items.Count >= (CurrentLimit + CurrentOverflowLimit))
            {
                int currentIndex = LogCollection.IndexOf(this.Items[CurrentLimit] as LogElement);
                if (currentIndex == -1)
                {
                    // The entry at visible position 500 was not found in LogCollection, so nothing
                    // is marked.
                    return;
                }
                LogElement temp = LogCollection[currentIndex];

                while (!temp.IsHistoryLog)
                {
                    temp.IsHistoryLog = true;
                    currentIndex++;

                    if (currentIndex >= LogCollection.Count)
                    {
                        break;
                    }

                    temp = LogCollection[currentIndex];
                }

                Refresh();
            }
        }


        /// <summary>
        /// Reapplies the filter, then selects the first row if rows exist and nothing is selected.
        /// </summary>
        void Refresh()
        {
            if (view != null)
            {
                view.Refresh();
            }

            if (this.Items.Count > 0)
            {
                if (this.SelectedIndex == -1)
                {
                    this.SelectedIndex = 0;
                }
            }

        }

        #endregion
        /// <summary>
        /// Stored in each context-menu item's Tag.
        /// </summary>
        enum ContextMenuItemType
        {
            Clear,
            ShowInformation,
            ShowWarning,
            ShowError,
            ShowHistory,
            ShowAll
        }
    }
}
