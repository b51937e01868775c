/*
 * Drives a tag-based file search window. Tags chosen in allTagsLV or relatedTagsLV go into a
 * search selection, ShowResults turns them into a file list through Manager, and a background
 * thread feeds those files into the results folder of the eb explorer browser. Three DataContexts
 * split the state: searchContext and treeContext share one Selection but are given separately to
 * the search and tree tabs, and manualContext holds files dropped onto the tag list while
 * onTagDropPopup is open. Tag edits on selected files stay staged in the current context until
 * SaveItemTagsBtn_Click writes them or CancelItemTagsBtn_Click reloads them, and
 * CheckItemModification asks before any step that would replace them. Tags are dragged in-process
 * under the XTTagData format, while files arrive in the shell IDList format. A WM_SYSCOMMAND hook
 * turns closing into a minimize followed by Close on deactivation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.WindowsAPICodePack.Shell.ExplorerBrowser;
using Microsoft.WindowsAPICodePack.Shell;
using XTagger.DAL;
using System.IO;
using System.Reflection;

using System.ComponentModel;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using WPFUserControls;
using System.Windows.Interop;
using System.Diagnostics;
using System.Runtime.InteropServices; //DllImport
using X_Tagger.BL;


namespace X_Search
{
    /// <summary>
    /// Interaction logic for Search.xaml
    /// </summary>
    public partial class Search : GlassWindow
    {
        #region private props
        /// <summary>
        /// Owns the DataContexts and the shared AllTagsList. Its currentContext is the context that
        /// the details panels, drops and saves act on, and setSearchView and setTreeView switch it
        /// between searchContext and treeContext.
        /// </summary>
        public DataContextManager dcManager = new DataContextManager();

        /// <summary>
        /// Background thread that fills the results folder. ShowResults is the only place one is
        /// started, and it aborts and joins the previous thread first, so at most one runs at a
        /// time.
        /// </summary>
        private Thread updateResultsFolder;
        /// <summary>
        /// File list that the fill thread walks. ShowResults replaces it only after joining the
        /// previous thread, so the list never changes while that thread is enumerating it.
        /// </summary>
        List<FileMetaSystemInfo> resultsFiles;
        private List<Note> _resultsNote;

        /// <summary>
        /// Context of the search tab. Its Selection holds the chosen tags, the related tags and the
        /// results.
        /// </summary>
        private DataContext searchContext;
        /// <summary>
        /// Context of the tree tab. The constructor gives it the same Selection object as
        /// searchContext, so chosen tags and results carry over between tabs; only Selection is
        /// shared here.
        /// </summary>
        private DataContext treeContext;
        /// <summary>
        /// Context for files dropped onto the tag list. Its SelectedItems feed onTagDropListView,
        /// and the drop popup's Save and Cancel buttons act on it whatever currentContext is.
        /// </summary>
        private DataContext manualContext;

        /// <summary>
        /// Remembered open state of the two popups. Window_Deactivated closes the popups but leaves
        /// these flags as they are, and Window_Activated reopens the popups from them, so the
        /// popups hide while the window is inactive.
        /// </summary>
        public bool isOnTagPopupOpen;
        public bool isSaveCancelPopup;
        /// <summary>
        /// Default quick search: the first stored one, or an empty one if none is stored.
        /// ShowResults falls back to its tags when no tag is chosen, and
        /// setSelectionAsDefault_Click overwrites them.
        /// </summary>
        private QuickSearch mainSearch;
        /// <summary>
        /// Text of newTagTB captured when the box loses focus. addNewTag uses it only while it
        /// still equals the box text.
        /// </summary>
        private string newTag = string.Empty;
        private HelpMainForm _helpForm;
        private readonly HelpWizard _helpWizard;
        private BackgroundWorker _newVersionWorker = new BackgroundWorker();
        /// <summary>
        /// True while the details panels are animating. ToggleDetailsView ignores calls until
        /// invalidateEB clears it.
        /// </summary>
        private bool animating;
        /// <summary>
        /// Read by the drop handlers, which leave the event unhandled and do nothing while it is
        /// true.
        /// </summary>
        private bool inDragDrop;
        #endregion

        #region interop
        /// <summary>
        /// Win32 WM_SYSCOMMAND message number and the SC_ command codes it carries in wParam. They
        /// are used both to send minimize and maximize requests and to recognise them in
        /// WindowProc.
        /// </summary>
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_RESTORE = 0xF120;
        public const int SC_CLOSE = 0xF060;
        /// <summary>
        /// Native handle of this window, read in Window_Loaded and used as the target of every
        /// SendMessage call.
        /// </summary>
        IntPtr m_hWnd;

        #endregion
        #region constructor

        /// <summary>
        /// Hooks up the custom popup placement callbacks, creates the three contexts and the help
        /// wizard, then sets tooltip defaults for the whole process. If building the contexts
        /// fails, an ErrorForm is shown and the window closes; the exception is not passed on.
        /// </summary>
        public Search()
        {

            InitializeComponent();
            this.onTagDropPopup.CustomPopupPlacementCallback = onTagDropPopupPlacementCB;
            this.saveCancelPopup.CustomPopupPlacementCallback = saveCancelPopupPlacementCB;
            this.operationsGrid.CustomPopupPlacementCallback = OperationsGridCustomPlacement;

            // Turns on Windows Forms interop in WPF's message loop, for the Windows Forms content
            // hosted in this window.
            System.Windows.Forms.Integration.WindowsFormsHost.EnableWindowsFormsInterop();
            try
            {
                searchContext = dcManager.createNewDataContext();

                // Any change to the chosen search tags clears the input box and the captured
                // newTag, through Search_Tags_CollectionChanged.
                this.searchContext.Selection.Tags.CollectionChanged += Search_Tags_CollectionChanged;

                this.treeContext = dcManager.createNewDataContext();
                // Because the Selection object is shared, adding or resetting tags through either
                // context affects both, and resetSearch resets it through both references.
                this.treeContext.Selection = searchContext.Selection;

                this.manualContext = dcManager.createNewDataContext();
                // _helpWizard is readonly and assigned only here, so it stays null if
                // createNewDataContext throws first.
                this._helpWizard = new HelpWizard(this);
            }
            catch (Exception err)
            {
                ErrorForm error = new ErrorForm(err) { Title = "Initialization error, please restart X-Tagger" };
                error.ShowDialog();
                this.Close();
            }
            // OverrideMetadata on DependencyObject changes these tooltip defaults for every
            // element in the process. WPF allows one override per property and type, so these
            // calls only succeed the first time a Search is built in a process. Int32.MaxValue
            // milliseconds, about 24.8 days, keeps a tooltip open for as long as the mouse stays
            // on its element.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(Int32.MaxValue));

            // show tooltips on disabled controls
            ToolTipService.ShowOnDisabledProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(true));

            // Tooltips open to the right of their element, then shift 25 units further right and
            // 25 units up.
            ToolTipService.PlacementProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(System.Windows.Controls.Primitives.PlacementMode.Right));

            ToolTipService.HorizontalOffsetProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(25.0));

            ToolTipService.VerticalOffsetProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(-25.0));

            // The ShowToolTip setting is read once, here, when this default is registered.
            ToolTipService.IsEnabledProperty.OverrideMetadata(typeof(DependencyObject),
                new FrameworkPropertyMetadata(Properties.Settings.Default.ShowToolTip));
        }

        #endregion

        #region Events
        /// <summary>
        /// Give other classes access to the help form and the wizard. HelpForm stays null until
        /// OpenHelpForm or a first run creates it.
        /// </summary>
        public HelpMainForm HelpForm { get { return this._helpForm; } }
        public HelpWizard HelpWizard { get { return this._helpWizard; } }

        /// <summary>
        /// Keeps the attached popups and help windows following the window. An open Popup does not
        /// move with its target window by itself, so the non-public Popup.UpdatePosition method is
        /// found by reflection and called for each open popup.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if(onTagDropPopup.IsOpen)
            {
                MethodInfo mi = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(onTagDropPopup, null);  
            }
            if (this.saveCancelPopup.IsOpen)
            {
                MethodInfo mi = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);
                mi.Invoke(saveCancelPopup, null);
            }
            if (this._helpForm != null)
            {
                this._helpForm.WindowLocationChanged();
            }
            if (this.HelpWizard != null)
            {
                this.HelpWizard.WindowLocationChanged();
            }
        }

        /// <summary>
        /// Runs on every activation. It reloads tags through Manager, reopens any popup whose
        /// remembered flag is set (Window_Deactivated closed it), and puts the caret back in
        /// newTagTB.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            Manager.Instance.UpdateTags();
            onTagDropPopup.IsOpen = this.isOnTagPopupOpen;
            this.saveCancelPopup.IsOpen = this.isSaveCancelPopup;
            newTagTB.Focus();
        }

        /// <summary>
        /// HideHelp and ShowHelp pass this window's deactivation and activation on to the help form
        /// and the wizard, if they exist, through their WindowDeactivated and WindowActivated
        /// methods.
        /// </summary>
        public void HideHelp()
        {
            if (this._helpForm != null)
            {
                this._helpForm.WindowDeactivated();
            }
            if (this._helpWizard != null)
            {
                this._helpWizard.WindowDeactivated();
            }
        }

        public void ShowHelp()
        {
            if (this._helpForm != null)
            {
                this._helpForm.WindowActivated();
            }
            if (this._helpWizard != null)
            {
                this._helpWizard.WindowActivated();
            }
        }

        /// <summary>
        /// Called after each fill thread is started. It does nothing on first run; otherwise it
        /// opens the trial-ended dialog, owned by this window, when DataAccess reports the version
        /// invalid.
        /// </summary>
        private void CheckTrial()
        {
            if (Properties.Settings.Default.FirstRun)
            {
                return;
                
            }
            if (DataAccess.Instance.IsVersionInValid())
            {
                ValidationResult validationResult = new ValidationResult() { Owner = this };
                validationResult.OpenTrialEnded();
            }
        }
        /// <summary>
        /// Opens the hyperlink's URI through the shell, which launches the default handler, and
        /// marks the navigation handled so WPF does not also attempt it.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string link = ((Hyperlink)sender).NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(link));
            e.Handled = true;
        }


        /// <summary>
        /// Ends the close sequence: CloseBtn_Click and CloseCmdExecuted set closing and then
        /// minimize, and the deactivation that follows arrives here and calls Close. In every case,
        /// open popups are closed because popups are separate top-level windows that would
        /// otherwise stay on screen; their remembered flags are kept so Window_Activated can reopen
        /// them. Any exception in this handler is swallowed.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (this.closing)
                {
                    this.Close();
                }
                if (this.onTagDropPopup.IsOpen)
                {
                    this.onTagDropPopup.IsOpen = false;
                }
                if (this.saveCancelPopup.IsOpen)
                {
                    this.saveCancelPopup.IsOpen = false;
                }
                newTagTB.Focus();
            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// Filter predicate for both tag list views. Items that are not TagUI are hidden, and a
        /// blank or whitespace-only box shows every tag. Otherwise a tag shows when its name starts
        /// with the box text, ignoring case: with "ph" typed, "Photos" stays and "Graph" is hidden.
        /// Only the blank test trims the text, so a leading space makes the prefix test fail for
        /// names that do not themselves start with a space.
        /// </summary>
        private bool filterTags(object obj)
        {
            TagUI tagUI = obj as TagUI;
            if (tagUI == null)
            {
                return false;
            }
            var str = this.newTagTB.Text;
            if (str.Trim().Length == 0)
            {
                return true;
            }
            if (tagUI.Name.ToLower().StartsWith(str.ToLower()))
            {
                return true;
            }
            return false;

        }

        private bool filterFileApp(object obj)
        {
            FileMetaSystemInfo file = obj as FileMetaSystemInfo;
            if (file == null)
            {
                return false;
            }
            var str = this.newTagTB.Text;
            if (str.Trim().Length == 0)
            {
                return true;
            }
            if (file.Name.ToLower().StartsWith(str.ToLower()))
            {
                return true;
            }
            return false;

        }

        /// <summary>
        /// Finishes the setup that needs the visual tree and the native handle. It binds the
        /// browsers and lists to the contexts, runs the default search, hooks tag dragging and
        /// window messages, starts the version check, and shows the trial banner and first-run
        /// help. Any exception shows an ErrorForm and closes the window.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {

                // Each context keeps its own explorer browser; refreshDetails reads SelectedItems
                // from currentContext.Eb.
                searchContext.Eb = eb;
                treeContext.Eb = eb_Tree;

                searchContext.Selection.Results.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Results_CollectionChanged);

                searchContext.Selection.RelatedTags.CollectionChanged +=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler
                        (RelatedTags_CollectionChanged);

                // currentContext is set before the lists below bind to it.
                // TabControl_SelectionChanged ignores tab changes until it is non-null.
                this.dcManager.currentContext = searchContext;
                allTagsLV.ItemsSource = this.dcManager.AllTagsList;
                allTagsLV.Items.Refresh();

                relatedTagsLV.ItemsSource = this.dcManager.currentContext.Selection.RelatedTags;

                selectedTagsLV.ItemsSource = this.dcManager.currentContext.Selection.Tags;
                selectedTagsLV.Items.Refresh();
                
                selectedItemTags.ItemsSource = this.dcManager.currentContext.SelectedItems.Tags;
                selectedItemAutoTags.ItemsSource = this.dcManager.currentContext.SelectedItems.AutoTags;
                // The drop popup lists manualContext's tags, and Tags_CollectionChanged switches
                // between its empty label and its list as that collection fills and empties.
                onTagDropListView.ItemsSource = this.manualContext.SelectedItems.Tags;
                this.manualContext.SelectedItems.Tags.CollectionChanged += this.Tags_CollectionChanged;
                eb.InitializeComponent();
                // Prepares the results folder that ShowResults later clears and fills.
                this.eb.ExplorerBrowserControl.initResultsFolder();
                // Both browsers use SelectedItems_CollectionChanged, which always loads into
                // currentContext, so selection changes from either browser go to whichever context
                // is current.
                this.eb.SelectedItems.CollectionChanged +=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SelectedItems_CollectionChanged);


                this.eb_Tree.InitializeComponent();
                // The tree tab starts at the Libraries known folder.
                this.eb_Tree.ExplorerBrowserControl.Navigate((ShellObject)KnownFolders.Libraries);
                this.eb_Tree.SelectedItems.CollectionChanged +=
                    new System.Collections.Specialized.NotifyCollectionChangedEventHandler(SelectedItems_CollectionChanged);

                //Load tags and get the only search avaliable at the moment
                var searches = Manager.Instance.getQuickSearches();
                // Only the first stored quick search is used. With none stored, an empty
                // QuickSearch is created and no initial search runs.
                if (searches.Count > 0)
                {
                    this.mainSearch = searches.First();
                    searchFiles(this.mainSearch.Tags.ToArray());
                }
                else
                {
                    this.mainSearch = new QuickSearch();
                }


                // Tag Drag & Drop event attach
                allTagsLV.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(List_PreviewMouseLeftButtonDown), true);
                // Passing true for handledEventsToo lets these handlers run even after the
                // ListView has marked the click handled for its own selection. The down handler
                // prepares a possible tag drag and the up handler cancels it.
                allTagsLV.AddHandler(ListView.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftUp), true);

                relatedTagsLV.AddHandler(ListView.MouseLeftButtonDownEvent, new MouseButtonEventHandler(List_PreviewMouseLeftButtonDown), true);
                relatedTagsLV.AddHandler(ListView.MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnMouseLeftUp), true);

                // Double-clicking the custom header toggles maximize through
                // Rectangle_MouseDoubleClick, again receiving events that child controls already
                // handled.
                header.AddHandler(System.Windows.Controls.Control.MouseDoubleClickEvent, new MouseButtonEventHandler(Rectangle_MouseDoubleClick), true);
                // Drag and drop to tag files end

                if (Microsoft.WindowsAPICodePack.Shell.GlassWindow.AeroGlassCompositionEnabled)
                {
                    // With glass composition on, the frame becomes glass, ViewTabControl is kept
                    // out of the glass, and the close panel gets a solid white background.
                    this.SetAeroGlassTransparency();
                    closePanel.Background = new SolidColorBrush(Colors.White);
                    this.ExcludeElementFromAeroGlass(ViewTabControl);
                }

                // The handle only exists once the window's source has been created, which is why
                // this runs in Loaded and not in the constructor. From here on, WindowProc sees
                // every message sent to the window.
                m_hWnd = new WindowInteropHelper(this).Handle;
                HwndSource.FromHwnd(m_hWnd).AddHook(new HwndSourceHook(WindowProc));

                this._newVersionWorker.DoWork += this.CheckVersionWorker;
                this._newVersionWorker.RunWorkerCompleted += this.CheckVersionWorkerComplete;

                // The version check runs on a worker thread. Its completion handler runs back on
                // the UI thread because the worker is started from that thread.
                this._newVersionWorker.RunWorkerAsync();

                // Any value other than 99 shows the trial banner. 1 shows the last-day text, 5
                // would show "Trial days left : 5", and 0 or less shows the ended text; each text
                // is wrapped in a link whose clicks go to Hyperlink_RequestNavigate.
                var daysleft = DataAccess.Instance.TrialDayLeft();
                if (daysleft != 99)
                {
                    TopMessageBox.Visibility = TrialDayLeft.Visibility = Visibility.Visible;
                    Run r;
                    if (daysleft == 1)
                    {
                        r= new Run("Last day of your trial");
                    }
                    else if (daysleft > 0)
                    {
                        r = new Run("Trial days left : " + daysleft);
                    }
                    else
                    {
                        r = new Run(TrialDayLeft.Text = "Trial has endend");
                    }
                    var h = new Hyperlink(r);
                    h.NavigateUri = new Uri("http://store.example/Purchase");
                    h.RequestNavigate += new RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    TrialDayLeft.Inlines.Clear();
                    TrialDayLeft.Inlines.Add(h);
                }

                // On first run, the help form is created and owned by this window but not shown
                // here, and the wizard starts.
                if (Properties.Settings.Default.FirstRun)
                {
                    this._helpForm = new HelpMainForm();
                    this._helpForm.Owner = this;
                    this.HelpWizard.StartWizard();
                }
            }
            catch (Exception err)
            {
                ErrorForm error = new ErrorForm(err);
                error.ShowDialog();
                this.Close();
            }
        }

        private void CreateTooltips()
        {
           
        }

        /// <summary>
        /// Runs on the worker thread. The bool from AppAccess.IsNewVersion is passed to the
        /// completion handler through e.Result.
        /// </summary>
        private void CheckVersionWorker(Object sender, DoWorkEventArgs e)
        {
            e.Result = AppAccess.IsNewVersion();
        }

        /// <summary>
        /// Fades the new-version notice in from transparent over 500 ms and reveals the top message
        /// box, which also holds the trial banner.
        /// </summary>
        private void CheckVersionWorkerComplete(Object sender, RunWorkerCompletedEventArgs e)
        {
            if ((bool)e.Result)
            {
                this.NewVersionAvailable.Opacity = 0;
                this.TopMessageBox.Visibility = this.NewVersionAvailable.Visibility = Visibility.Visible;
                DoubleAnimation fade = new DoubleAnimation() { Duration = new Duration(TimeSpan.FromMilliseconds(500d)), To = 1 };
                this.NewVersionAvailable.BeginAnimation(Control.OpacityProperty, fade);
            }
        }

        /// <summary>
        /// Queries Manager with the given tags and passes the returned list to ShowResults
        /// explicitly.
        /// </summary>
        private void searchFiles(Tag[] tags)
        {
            var files = Manager.Instance.GetFiles(tags);
            ShowResults(files);
            selectedTagsLV.Items.Refresh();
        }

        /// <summary>
        /// The selection has recomputed its related tags, so their list is redrawn and the related
        /// tab enabled.
        /// </summary>
        private void RelatedTags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            relatedTagsLV.Items.Refresh();
            this.relatedTagsTab.IsEnabled = true;
        }


        /// <summary>
        /// Any change to the selection's results triggers a full ShowResults, which stops and
        /// restarts the folder fill.
        /// </summary>
        private void Results_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ShowResults();
        }

        /// <summary>
        /// The sender is manualContext's tag collection. An empty collection shows the placeholder
        /// label; otherwise the list itself is shown.
        /// </summary>
        private void Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (((ObservableCollection<TagUI>)sender).Count > 0)
            {
                onDragPopupEmptyLabel.Visibility = Visibility.Collapsed;
                onTagDropListView.Visibility = Visibility.Visible;
            }
            else
            {
                onDragPopupEmptyLabel.Visibility = Visibility.Visible;
                onTagDropListView.Visibility = Visibility.Collapsed;
            }


        }

        /// <summary>
        /// A tag was added to or removed from the search, so the typed filter text and the captured
        /// newTag are both cleared.
        /// </summary>
        private void Search_Tags_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.newTagTB.Text = "";
            this.newTag = "";
        }

        /// <summary>
        /// Used by both explorer browsers. A Reset first offers to save staged tag edits, then
        /// empties currentContext.SelectedItems. Each added shell item is resolved to a
        /// FileMetaSystemInfo and appended. A parsing name that begins with ':' or a null Parent
        /// returns from the whole handler, so later items are not added and the panel states below
        /// are not updated. The wizard is notified at most once per batch, on the first item that
        /// is not a folder.
        /// </summary>
        private void SelectedItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                CheckItemModification();
                this.dcManager.currentContext.SelectedItems.Items.Clear();
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                selectedItemTags.AllowDrop = true;
                bool wizardNotified = false;

                foreach (ShellObject shellObject in e.NewItems)
                {
                    if (shellObject.ParsingName.StartsWith(":"))
                    {
                        return;
                    }
                    if (shellObject.Parent == null)
                    {
                        return;
                    }
                    FileMetaSystemInfo file = Manager.Instance.TryGetFile(shellObject);
                    this.dcManager.currentContext.SelectedItems.Items.Add(file);
                    if (this.HelpWizard.IsActive && !wizardNotified && !(shellObject is ShellFolder))
                    {
                        this._helpWizard.EditAssociationInDetailsView();
                        wizardNotified = true;
                    }
                }
            }
            // The details and auto-tag panel states are read from currentContext once its items
            // have changed.
            detailsView.IsEnabled = this.dcManager.currentContext.DetailViewEnabled;
            autoTagsView.Visibility = this.dcManager.currentContext.AutoTagViewVisible;
            autoTagsView.IsEnabled = this.dcManager.currentContext.AutoTagViewEnabled;
            selectedItemAutoTags.Items.Refresh();
            selectedItemTags.Items.Refresh();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Double-click here and Enter in allTagsLV_KeyUp both act on the list's SelectedItem,
        /// through MoveTagFromTagList.
        /// </summary>
        private void searchTagsLI_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListView li = sender as ListView;
            if (li == null)
            {
                return;
            }
            TagUI tagUI = li.SelectedItem as TagUI;
            if (tagUI == null)
            {
                return;
            }
            this.MoveTagFromTagList(tagUI);
        }

        /// <summary>
        /// Where a chosen tag goes depends on the mode. While the drop popup is open, it is added
        /// to every dropped file in manualContext unless already listed. Otherwise, and only while
        /// search_GridRight is enabled (the search tab), it joins the search, the results refresh,
        /// and the related tab is selected when related tags exist. On the tree tab with no popup
        /// open, nothing happens.
        /// </summary>
        private void MoveTagFromTagList(TagUI tagUI)
        {
            if (this.onTagDropPopup.IsOpen == true)
            {
                if (this.manualContext.SelectedItems.Tags.Contains(tagUI) == false)
                {
                    this.manualContext.SelectedItems.AddTagToAllFile(tagUI); 
                    onTagDropListView.Items.Refresh();
                }
            }
            else
            {
                if (search_GridRight.IsEnabled == true)
                {
                    this.dcManager.currentContext.Selection.AddTag(tagUI);
                    ShowResults();
                    if (this.dcManager.currentContext.Selection.RelatedTags.Count > 0)
                    {
                        this.relatedTagsTab.IsEnabled = true;
                        this.tagsList.SelectedItem = this.relatedTagsTab;

                    }
                    if (this.HelpWizard.IsActive)
                    {
                        this.HelpWizard.OnShowResults();
                        this.HelpWizard.CloseWizard();
                    }
                }
            }
        }

        private void WaitAndClose(int ms)
        {
            DateTime waitTime = DateTime.Now.AddMilliseconds(ms);
            do
            {
            } while (waitTime.CompareTo(DateTime.Now) > 0);
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            resetSearch();
        }
        /// <summary>
        /// Clears the search back to all tags, and does nothing while resetBtn is disabled. Staged
        /// edits are offered for saving first. The fill thread is aborted and joined before the
        /// results folder is cleared, so it cannot add files after the clear. Then the shared
        /// Selection is reset.
        /// </summary>
        internal void resetSearch()
        {
            if (resetBtn.IsEnabled == false)
            {
                return;
            }
            CheckItemModification();  
            if (this.updateResultsFolder != null)
            {
                this.updateResultsFolder.Abort();
                this.updateResultsFolder.Join();
            }
            this.eb.ExplorerBrowserControl.clearResults();  
            this.searchContext.Selection.Reset();
            this.treeContext.Selection.Reset();
            this.relatedTagsLV.Items.Refresh();
            this.selectedTagsLV.Items.Refresh();
            this.newTagTB.Focus();
            this.setToAllTags();
        }

        /// <summary>
        /// Acts only when currentContext has unsaved tag edits. Yes saves them through
        /// SaveItemTagsBtn_Click; No discards them through CancelItemTagsBtn_Click, which reloads
        /// the context from the browser selection. Callers run it before any step that would
        /// replace the selected items.
        /// </summary>
        private void CheckItemModification()
        {
            if (dcManager.currentContext.SelectedItems.Dirty())
            {
                if (MessageBox.Show("Do you wish to save the modifications? unsaved change will be lost", "Save modifications?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    CancelItemTagsBtn_Click(null, null);
                }
                else
                {
                    SaveItemTagsBtn_Click(null, null);
                }  
            }
        }

        /// <summary>
        /// Picks the result list and refills the results folder. An explicit list is used as given.
        /// Otherwise, if tags are chosen the selection recomputes its results, and if none are
        /// chosen Manager is queried with mainSearch's tags. A live fill thread is aborted and
        /// joined first, so resultsFiles is never replaced while it is being enumerated.
        /// </summary>
        public void ShowResults(List<FileMetaSystemInfo> results = null)
        {
            if (this.updateResultsFolder != null)
            {
                // ThreadState is a set of flags (a background thread that waits reports Background
                // and WaitSleepJoin), so a thread that has not ended is aborted whatever its state.
                if (this.updateResultsFolder.IsAlive)
                {
                    this.updateResultsFolder.Abort();
                }
            }
            if (this.updateResultsFolder != null)
            {
                this.updateResultsFolder.Join();
            }
            if (results != null)
            {
                this.resultsFiles = results;
            }
            else
            {
                if (this.searchContext.Selection.Tags.Count > 0)
                {
                    this.searchContext.Selection.RefreshResults();
                    this.resultsFiles = this.searchContext.Selection.Results.ToList();
                }
                else
                {
                    this.resultsFiles = Manager.Instance.GetFiles(this.mainSearch.Tags.ToArray());
                }
            }
            // The folder is cleared before the null check, so a null list leaves it empty and no
            // fill thread or trial check runs.
            this.eb.ExplorerBrowserControl.clearResults();
            if (this.resultsFiles == null)
            {
                return;
            }
            this.updateResultsFolder = new Thread(this.addFilesToSearchResultsFolder);
            // A background thread does not keep the process alive after the window closes.
            this.updateResultsFolder.IsBackground = true;
            this.updateResultsFolder.Start();
            CheckTrial();
        }

        /// <summary>
        /// Thread body: adds each result path to the folder in list order. An abort arrives as
        /// ThreadAbortException and is caught here, so a partial fill ends quietly; the runtime
        /// raises it again at the end of the catch, which still ends the thread.
        /// </summary>
        private void addFilesToSearchResultsFolder()
        {
            try
            {
                foreach (FileMetaSystemInfo file in this.resultsFiles)
                {
                    this.addToSearchResultsFolder(file.FullPath);
                }
            }
            catch (ThreadAbortException)
            {
                //No matter what kind of thread abort catch the exception so no break point are activated
            }
        }

        /// <summary>
        /// Resolves a path to a shell item and adds it to the results folder. GetAttributes tells
        /// folders from files: folders go through ShellObject.FromParsingName and files through
        /// ShellFile.FromFilePath. Paths that no longer exist are skipped, while other I/O errors
        /// are passed to the caller. It is called from the fill thread and, in setSearchView, from
        /// the UI thread.
        /// </summary>
        private void addToSearchResultsFolder(string filePath)
        {
            FileAttributes fileAttrs;
            try
            {
                fileAttrs = System.IO.File.GetAttributes(filePath);
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return;
            }
            ShellObject so =
                (fileAttrs & FileAttributes.Directory) ==
                FileAttributes.Directory ? ShellObject.FromParsingName(filePath) : ShellFile.FromFilePath(filePath);
            this.eb.ExplorerBrowserControl.AddToResultsFolder(so);
        }

        private void RemoveFromSearchResultsFolder(string filePath)
        {
            FileAttributes fileAttrs;
            try
            {
                fileAttrs = System.IO.File.GetAttributes(filePath);
            }
            catch (System.IO.FileNotFoundException)
            {
                return;
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                return;
            }
            ShellObject so =
                (fileAttrs & FileAttributes.Directory) ==
                FileAttributes.Directory ? ShellObject.FromParsingName(filePath) : ShellFile.FromFilePath(filePath);
            this.eb.ExplorerBrowserControl.RemoveFromResultsFolder(so);
        }

        /// <summary>
        /// Double-clicking a chosen search tag removes it. The ListViewItem and ListView are found
        /// by walking up the visual tree from the clicked element, and the container is mapped back
        /// to its TagUI; a click outside any item does nothing.
        /// </summary>
        private void Label_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);

            this.removeSearchSelectedTags(item);
        }

        /// <summary>
        /// Button version of the same lookup and removal.
        /// </summary>
        private void removeSearchSelectedTags_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.removeSearchSelectedTags(item);
        }

        /// <summary>
        /// Removes a tag from the current search. When no tags are left, the view returns to all
        /// tags and ShowResults then falls back to mainSearch's tags. The tag's Visibility is set
        /// back to Visible before allTagsLV is redrawn.
        /// </summary>
        private void removeSearchSelectedTags(TagUI tagUI)
        {
            this.dcManager.currentContext.Selection.Tags.Remove(tagUI);
            if (this.dcManager.currentContext.Selection.Tags.Count == 0)
            {
                this.setToAllTags();
            }
            this.selectedTagsLV.Items.Refresh();
            tagUI.Visibility = Visibility.Visible;
            this.allTagsLV.Items.Refresh();
            ShowResults();
        }

        //Find an ancestor of the given type in the visual tree
        private static T FindAncestor<T>(DependencyObject dep) where T : DependencyObject
        {
            // The search starts at the parent, so dep itself is never returned even when it is a
            // T. Only visuals have visual parents: a non-visual such as a Run inside a TextBlock
            // gives null, which callers treat as a click outside any item.
            if ((dep is System.Windows.Media.Visual) || (dep is System.Windows.Media.Media3D.Visual3D))
            {
                DependencyObject parent = System.Windows.Media.VisualTreeHelper.GetParent(dep);
                while (parent != null)
                {
                    var ancestor = parent as T;
                    if (ancestor != null)
                    {
                        return ancestor;
                    }
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }
            }
            return null;
        }

        /// <summary>
        /// Completion handler of the panel animation. It clears animating so another toggle can
        /// start, and invalidates both hosted explorer browsers so they repaint at the new layout.
        /// </summary>
        private void invalidateEB(object sender, EventArgs e)
        {
            this.animating = false;
            this.eb.ExplorerBrowserControl.Invalidate();
            this.eb_Tree.ExplorerBrowserControl.Invalidate();

        }

        /// <summary>
        /// Renames a tag from its context menu. The menu item's DataContext is the TagUI.
        /// QuickSearchForm opens with the name preselected, and an empty result leaves the tag
        /// unchanged; otherwise the new name is saved and allTagsLV redrawn.
        /// </summary>
        private void editTag_Click(object sender, RoutedEventArgs e)
        {
            var mi = e.OriginalSource as MenuItem;
            if (mi == null)
            {
                return;
            }
            TagUI tagUI = mi.DataContext as TagUI;
            if (tagUI == null)
            {
                return;
            }
            QuickSearchForm quickFormtag = new QuickSearchForm() { Owner = Application.Current.MainWindow, nameValue = { Text = tagUI.Name } };
            quickFormtag.nameValue.SelectAll();
            quickFormtag.ShowDialog();
            if (String.IsNullOrEmpty(quickFormtag.nameValue.Text))
            {
                return;
            }
            tagUI.Name = quickFormtag.nameValue.Text;
            tagUI.Save();
            allTagsLV.Items.Refresh();

        }

        /// <summary>
        /// After confirmation, dcManager.DeleteTag runs first, then every list that may show the
        /// tag is redrawn, and only after that is the tag itself removed through tagUI.delete().
        /// </summary>
        private void deleteTag_Click(object sender, RoutedEventArgs e)
        {
            var mi = e.OriginalSource as MenuItem;
            if (mi == null)
            {
                return;
            }
            TagUI tagUI = mi.DataContext as TagUI;
            if (tagUI == null)
            {
                return;
            }
            if (MessageBox.Show(string.Format("Do you wish to delete {0}?", tagUI.Name), "Delete tag", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            //Remove from new/auto tagging
            dcManager.DeleteTag(tagUI);

            allTagsLV.Items.Refresh();
            relatedTagsLV.Items.Refresh();
            onTagDropListView.Items.Refresh();
            selectedTagsLV.Items.Refresh();
            addOperationsTagsLV.Items.Refresh();
            removeOperationsTagsLV.Items.Refresh();
            selectedItemTags.Items.Refresh();
            selectedItemAutoTags.Items.Refresh();

            tagUI.delete();
        }

        /// <summary>
        /// Sorting replaces the SortDescriptions on each list's default collection view. That is
        /// the same view that carries the filterTags filter, so the filter is kept. The related
        /// list is sorted only when it has items, and each list scrolls to its selected item.
        /// </summary>
        private void tagOrderAlpha_Click(object sender, RoutedEventArgs e)
        {
            var allTagView = CollectionViewSource.GetDefaultView(this.allTagsLV.ItemsSource);
            allTagView.SortDescriptions.Clear();
            allTagView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
            this.allTagsLV.ScrollIntoView(this.allTagsLV.SelectedItem);
            if (this.dcManager.currentContext.Selection.RelatedTags.Count > 0)
            {
                var relatedTagView = CollectionViewSource.GetDefaultView(this.relatedTagsLV.ItemsSource);
                relatedTagView.SortDescriptions.Clear();
                relatedTagView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                this.relatedTagsLV.ScrollIntoView(this.relatedTagsLV.SelectedItem);
            }


        }

        /// <summary>
        /// Same as tagOrderAlpha_Click, but descending by Name.
        /// </summary>
        private void tagRevOrderAlpha_Click(object sender, RoutedEventArgs e)
        {
            var allTagView = CollectionViewSource.GetDefaultView(this.allTagsLV.ItemsSource);
            allTagView.SortDescriptions.Clear();
            allTagView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
            this.allTagsLV.ScrollIntoView(this.allTagsLV.SelectedItem);
            if (this.dcManager.currentContext.Selection.RelatedTags.Count > 0)
            {
                var relatedTagView = CollectionViewSource.GetDefaultView(this.relatedTagsLV.ItemsSource);
                relatedTagView.SortDescriptions.Clear();
                relatedTagView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
                this.relatedTagsLV.ScrollIntoView(this.relatedTagsLV.SelectedItem);
            }
        }

        /// <summary>
        /// Same as tagOrderAlpha_Click, but ordered by UsageCount with the most used tags first.
        /// </summary>
        private void tagOrderUsage_Click(object sender, RoutedEventArgs e)
        {

            var allTagView = CollectionViewSource.GetDefaultView(this.allTagsLV.ItemsSource);
            allTagView.SortDescriptions.Clear();
            allTagView.SortDescriptions.Add(new SortDescription("UsageCount", ListSortDirection.Descending));
            this.allTagsLV.ScrollIntoView(this.allTagsLV.SelectedItem);
            if (this.dcManager.currentContext.Selection.RelatedTags.Count > 0)
            {
                var relatedTagView = CollectionViewSource.GetDefaultView(this.relatedTagsLV.ItemsSource);
                relatedTagView.SortDescriptions.Clear();
                relatedTagView.SortDescriptions.Add(new SortDescription("UsageCount", ListSortDirection.Descending));
                this.relatedTagsLV.ScrollIntoView(this.relatedTagsLV.SelectedItem);
            }
        }

        /// <summary>
        /// When shell files are dropped while search tags are chosen, every chosen tag is added to
        /// each file and each file is saved at once, then the results refresh. The count check
        /// reads currentContext and the loop reads searchContext, which share the same Selection.
        /// With no tags chosen, the drop goes to DropOnTagList. Only the shell IDList format is
        /// handled; any other drop is left unhandled.
        /// </summary>
        private void RectangleDrop(object sender, DragEventArgs e)
        {
            //Prevent to execute code when changing context. its not clear because it is called.
            if (this.inDragDrop == true)
            {
                e.Handled = false;
                return;
            }
            if (this.dcManager.currentContext.Selection.Tags.Count == 0)
            {
                this.DropOnTagList(sender, e);
                return;
            }
            string[] formats = e.Data.GetFormats();
            foreach (string str in formats)
            {
                if (str == "Shell IDList Array")
                {
                    var files = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                    foreach (var file in files)
                    {
                        FileMetaSystemInfo fileRes = Manager.Instance.TryGetFile(file);
                        foreach (TagUI tag in searchContext.Selection.Tags)
                        {
                            fileRes.Tags.Add(tag);
                        }
                        fileRes.Save();
                    }
                    e.Handled = true;
                    ShowResults();
                    return;
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// Counterpart of RectangleDrop: removes every chosen search tag from each dropped file,
        /// collects the files, and saves them in one Manager.SaveFiles call. Files are looked up
        /// here by ParsingName, not by ShellObject.
        /// </summary>
        private void DeleteDrop(object sender, DragEventArgs e)
        {
            //Prevent to execute code when changing context. its not clear because it is called.
            if (this.inDragDrop == true)
            {
                e.Handled = false;
                return;
            }
            if (this.dcManager.currentContext.Selection.Tags.Count == 0)
            {
                this.DropOnTagList(sender, e);
                return;
            }
            string[] formats = e.Data.GetFormats();
            List<FileMetaSystemInfo> tagsToSave = new List<FileMetaSystemInfo>();
            foreach (string str in formats)
            {
                if (str == "Shell IDList Array")
                {
                    var files = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                    foreach (var file in files)
                    {
                        FileMetaSystemInfo fileRes = Manager.Instance.TryGetFile(file.ParsingName);
                        foreach (TagUI tag in searchContext.Selection.Tags)
                        {
                            fileRes.Tags.Remove(tag);
                        }
                        tagsToSave.Add(fileRes);
                    }
                    Manager.Instance.SaveFiles(tagsToSave);
                    e.Handled = true;
                    ShowResults();
                    return;
                }
            }
            e.Handled = false;
        }

        #endregion

        private void createTagBtn_Click(object sender, RoutedEventArgs e)
        {
            addNewTag();
        }

        /// <summary>
        /// Creates a tag named after the typed text, after confirmation. newTag is used only while
        /// it equals the box text, so both branches give the box's text, and an empty box does
        /// nothing.
        /// </summary>
        private void addNewTag()
        {
            Tag tag; 
                

            if (this.newTag == string.Empty || this.newTag != this.newTagTB.Text)
            {
                if (this.newTagTB.Text == string.Empty)
                {
                    return;
                }
                tag = new Tag(this.newTagTB.Text, false);
            }
            else
            {
                tag = new Tag(this.newTag, false);
            }

            if (MessageBox.Show(string.Format("Do you wish to save the new tag : {0}?", tag.Name), "Save new tag?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // When AllTagsList already reports the tag, nothing is created; the tag is selected
            // and scrolled into view in whichever tag list is visible.
            if (this.dcManager.AllTagsList.Contains(tag)) //Check if tag already exists
            {
                if (this.allTagsLV.Visibility == Visibility.Visible)
                {
                    this.allTagsLV.SelectedItem = tag;
                    this.allTagsLV.ScrollIntoView(tag);
                }
                else
                {
                    this.relatedTagsLV.SelectedItem = tag;
                    this.relatedTagsLV.ScrollIntoView(tag);
                }
                return;
            }
            // A new tag is saved, wrapped in a TagUI, and inserted at the top of the all list. It
            // is also inserted at the top of the related list when the related tab (index 1) is
            // selected.
            tag.Save();
            TagUI tagUI = new TagUI(tag);
            this.dcManager.AllTagsList.Insert(0, tagUI);
            allTagsLV.Items.Refresh();
            this.allTagsLV.SelectedItem = tagUI;
            this.allTagsLV.ScrollIntoView(tagUI);
            if (this.tagsList.SelectedIndex == 1)
            {
                this.dcManager.currentContext.Selection.RelatedTags.Insert(0, tagUI);
                relatedTagsLV.Items.Refresh();
                this.relatedTagsLV.SelectedItem = tagUI;
                this.relatedTagsLV.ScrollIntoView(tagUI);
            }
            // While the drop popup is open, the new tag is also added to every dropped file and
            // recorded in the tag tracker, whose visibility is then recalculated.
            if (this.onTagDropPopup.IsOpen)
            {
                if (this.manualContext.SelectedItems.Tags.Contains(tagUI))
                {
                    return;
                }
                this.manualContext.SelectedItems.Tags.Add(tagUI);
                foreach (FileMetaSystemInfo file in this.manualContext.SelectedItems.Items)
                {
                    if (!file.Tags.Contains(tagUI))
                    {
                        file.Tags.Add(tagUI);
                        
                    }
                    this.manualContext.SelectedItems.TagTrackerDetail.TrackTag(tagUI);
                }
                this.manualContext.SelectedItems.TagTrackerDetail.SetVisibility();
                this.onTagDropListView.Items.Refresh();
            }
            else
            {
                if (this.HelpWizard.IsActive)
                {
                    this.HelpWizard.AddTagToFile();
                }
            }
            // Clearing the box raises TextChanged, which reapplies the filter so all tags show
            // again.
            this.newTagTB.Text = string.Empty;

        }

        /// <summary>
        /// Lets the input box drive the visible tag list, which is allTagsLV at tab index 0 and
        /// relatedTagsLV otherwise. Up and Down move the selection within bounds, Enter adds a new
        /// tag when nothing is selected or uses the selected one, Escape clears the box, and any
        /// other key re-filters and selects the first match so Enter picks it. With three matches
        /// and the second selected, Down selects the third, and another Down stays there.
        /// </summary>
        private void newTagTB_KeyUp(object sender, KeyEventArgs e)
        {
            e.Handled = true;
            ListView lv;
            if (this.tagsList.SelectedIndex == 0)
            {
                lv = this.allTagsLV;
            }
            else
            {
                lv = this.relatedTagsLV;
            }
            if (e.Key == Key.Up)
            {
                if (lv.SelectedIndex > 0)
                {
                    lv.SelectedIndex -= 1;
                }
                return;
            }
            if (e.Key == Key.Down)
            {
                if (lv.SelectedIndex < (lv.Items.Count - 1))
                {
                    lv.SelectedIndex += 1;
                }
                return;
            }
            if (e.Key == Key.Enter)
            {
                if (lv.SelectedItem == null)
                {
                    this.addNewTag();
                }
                else
                {
                    this.MoveTagFromTagList((TagUI)lv.SelectedItem);
                }
                this.newTagTB.Text = string.Empty;

                return;
            }
            if (e.Key == Key.Escape)
            {
                this.newTagTB.Text = string.Empty;
                return;
            }
            setListViewFilter();
            if (lv.Items.Count > 0)
            {
                lv.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Captures the box text for addNewTag when focus leaves the box.
        /// </summary>
        private void newTagTB_LostFocus(object sender, RoutedEventArgs e)
        {
            this.newTag = this.newTagTB.Text;
        }

        /// <summary>
        /// Assigning null and then the predicate makes each view run filterTags again against the
        /// current box text.
        /// </summary>
        private void setListViewFilter()
        {
            var allTagView = CollectionViewSource.GetDefaultView(this.allTagsLV.ItemsSource);
            allTagView.Filter = null;
            allTagView.Filter = filterTags;
            var relatedTagView = CollectionViewSource.GetDefaultView(this.relatedTagsLV.ItemsSource);
            relatedTagView.Filter = null;
            relatedTagView.Filter = filterTags;
        }

        /// <summary>
        /// Staged edits are settled before the details panels open or close.
        /// </summary>
        private void detailViewBtn_Click(object sender, RoutedEventArgs e)
        {
            CheckItemModification();  
            this.ToggleDetailsView();
        }

        /// <summary>
        /// Animates the width of both detailsView and autoTagsView between 0 and 170 over 170 ms,
        /// using one shared animation. A panel at width 0 opens and any other width closes. Calls
        /// made while animating is set are ignored until the Completed handler clears it. The
        /// animation holds its end value afterwards, so detailsView.Width reads 0 or 170 on the
        /// next toggle.
        /// </summary>
        private void ToggleDetailsView()
        {
            if (this.animating == false)
            {

                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(170d));

                if (this.detailsView.Width == 0)
                {
                    animation.To = 170d;
                }
                else
                {
                    animation.To = 0d;
                }
                animation.Completed += this.invalidateEB;
                this.animating = true;
                this.detailsView.BeginAnimation(FrameworkElement.WidthProperty, animation);
                this.autoTagsView.BeginAnimation(FrameworkElement.WidthProperty, animation);

            }

        }

        /// <summary>
        /// List_PreviewMouseLeftButtonDown attaches this handler to a ListViewItem. With the left
        /// button held and the mouse over the window, it starts a copy drag that carries the item's
        /// TagUI under XTTagData, the format the tag drop targets check for. DoDragDrop blocks
        /// until the drop ends; then the handler detaches itself and mouse capture is released, so
        /// the next press starts fresh. Drag exceptions are swallowed.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            if (this.IsMouseOver == false)
            {
                return;
            }
            // DragDrop is performed here  
            var tr = sender as ListViewItem;
            TagUI tagUI = tr.DataContext as TagUI;
            //initialise the DataObject with the data to be dragged
            DataObject data = new DataObject("XTTagData", tagUI);


            try
            {
                DragDrop.DoDragDrop(tr, data, DragDropEffects.Copy);
            }
            catch (Exception)
            {
            }
            tr.RemoveHandler(ListViewItem.MouseMoveEvent, new MouseEventHandler(OnMouseMove));
            Mouse.Capture(null);

        }

        /// <summary>
        /// Prepares a possible drag. The pressed ListViewItem captures the mouse so moves keep
        /// reaching it, and OnMouseMove is attached to it. A press outside any item does nothing.
        /// </summary>
        private void List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            if (listViewItem == null)
            {
                return;
            }

            listViewItem.CaptureMouse();
            listViewItem.AddHandler(ListViewItem.MouseMoveEvent, new MouseEventHandler(OnMouseMove)); // Attach to the ListViewItem so we know which TagUI to use in the dragdrop thing
        }

        /// <summary>
        /// Cancels a drag that never started. If OriginalSource is not a ListViewItem, tr is null
        /// and the inner catch absorbs the resulting exception; the finally still releases capture.
        /// </summary>
        private void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            var tr = e.OriginalSource as ListViewItem;
            try
            {
                try
                {
                    tr.RemoveHandler(ListViewItem.MouseMoveEvent, new MouseEventHandler(OnMouseMove));
                }
                catch
                {
                }
            }
            finally
            {
                Mouse.Capture(null);
            }

        }

        /// <summary>
        /// Starts manual tagging of dropped files. After the offer to save staged edits,
        /// manualContext's tag list is cleared, the dropped shell items are resolved and added to
        /// its items, and the drop popup opens. The right dock and both tag-list drop targets stay
        /// disabled until onTagDropPopup_Save_Click or onTagDropPopup_Cancel_Click restore them.
        /// isOnTagPopupOpen is set together with the popup, so reactivation reopens it. Only the
        /// shell IDList format is handled.
        /// </summary>
        private void DropOnTagList(object sender, DragEventArgs e)
        {       
            string[] formats = e.Data.GetFormats();
            foreach (string str in formats)
            {
                if (str == "Shell IDList Array") //Validate that the format is supported
                {
                    //Check if selection has changed prior and ask to save changes
                    CheckItemModification();    

                    ShellObjectCollection files = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);

                    e.Handled = true;

                    manualContext.SelectedItems.Tags.Clear();
                    selectedItemTags.AllowDrop = true;

                    foreach (ShellObject file in files)
                    {
                        FileMetaSystemInfo fileRes = Manager.Instance.TryGetFile(file);
                        manualContext.SelectedItems.Items.Add(fileRes);
                    }


                    onTagDropListView.Items.Refresh();

                    this.isOnTagPopupOpen = this.onTagDropPopup.IsOpen = true;
                    this.dockPanelRight.IsEnabled = false;
                    this.allTagsLV.AllowDrop = false;
                    this.relatedTagsLV.AllowDrop = false;
                    if (this.HelpWizard.IsActive)
                    {
                        this.HelpWizard.CreateTagOnDrop();
                    }
                }
            }
        }

        /// <summary>
        /// Shows the no-drop cursor unless the data carries a dragged tag and its source is not the
        /// target itself.
        /// </summary>
        private void DropList_DragEnter(object sender, DragEventArgs e)
        {
            if ((!e.Data.GetDataPresent("XTTagData"))
                ||
               sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }

        }

        /// <summary>
        /// Dropping a tag on the selected-file tags stages it on every selected file of
        /// currentContext, unless it is already present, and opens the save/cancel popup for that
        /// change.
        /// </summary>
        private void DropList_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("XTTagData"))
            {

                TagUI tagUI = e.Data.GetData("XTTagData") as TagUI;
                if (this.dcManager.currentContext.SelectedItems.Tags.Contains(tagUI))
                {
                    return;
                }
                this.dcManager.currentContext.SelectedItems.AddTagToAllFile(tagUI);
                this.selectedItemTags.Items.Refresh();
                this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;

            }
        }


        /// <summary>
        /// Dropping a tag on the chosen-tags list adds it to the search, refreshes the results, and
        /// moves to the related tab when related tags exist. RectangleDrop then runs for every drop
        /// except a tag already in the search, so shell files dropped on this list are handled
        /// there.
        /// </summary>
        private void SelectedTagsLV_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("XTTagData"))
            {

                TagUI tagUI = e.Data.GetData("XTTagData") as TagUI;
                if (this.searchContext.Selection.Tags.Contains(tagUI))
                {
                    return;
                }
                this.searchContext.Selection.AddTag(tagUI);
                this.selectedTagsLV.Items.Refresh();
                this.ShowResults();
                if (searchContext.Selection.RelatedTags.Count > 0)
                {
                    this.relatedTagsTab.IsEnabled = true;
                    this.tagsList.SelectedItem = this.relatedTagsTab;
                }
                if (this.HelpWizard.IsActive)
                {
                    this.HelpWizard.OnShowResults();
                    this.HelpWizard.CloseWizard();
                }
            }
            this.RectangleDrop(sender, e);
        }

        private void setToRelatedTags()
        {
            this.tagsList.SelectedIndex = 1;
            setListViewFilter();
        }

        /// <summary>
        /// setToRelatedTags and setToAllTags select tag tab 1 or 0 and reapply the filter for the
        /// current text.
        /// </summary>
        private void setToAllTags()
        {
            this.tagsList.SelectedIndex = 0;
            setListViewFilter();
        }

        /// <summary>
        /// Discards staged edits: resets currentContext and reloads its items from the browser of
        /// the visible tab, which is eb_Tree when treeViewPanel is selected. The same early return
        /// for ':' names and parentless items as in SelectedItems_CollectionChanged also skips
        /// closing the popup. CheckItemModification calls this with null arguments.
        /// </summary>
        private void CancelItemTagsBtn_Click(object sender, RoutedEventArgs e)
        {

            this.dcManager.currentContext.Reset();
            ExplorerBrowser eb = this.eb;
            if (this.ViewTabControl.SelectedItem.Equals(this.treeViewPanel))
            {
                eb = this.eb_Tree;
            }

            selectedItemTags.AllowDrop = true;

            foreach (ShellObject shellObject in eb.SelectedItems)
            {
                if (shellObject.ParsingName.StartsWith(":"))
                {
                    return;
                }
                if (shellObject.Parent == null)
                {
                    return;
                }
                FileMetaSystemInfo file = Manager.Instance.TryGetFile(shellObject);
                this.dcManager.currentContext.SelectedItems.Items.Add(file);
            }

            detailsView.IsEnabled = true;

            this.selectedItemAutoTags.Items.Refresh();
            this.selectedItemTags.Items.Refresh();
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = false;

        }

        /// <summary>
        /// Writes staged edits only if the current context reports them dirty, then closes the
        /// popup. CheckItemModification also calls this with null arguments.
        /// </summary>
        private void SaveItemTagsBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.dcManager.currentContext.SelectedItems.Dirty())
            {
                this.dcManager.currentContext.SelectedItems.Save();
            }
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = false;
            if (this.HelpWizard.IsActive)
            {
                this.HelpWizard.AddTagToSelection();
            }
        }

        /// <summary>
        /// Context-menu add and remove on a tag in the selected-file list. The clicked TagUI is
        /// found by the visual-tree lookup, applied to every selected file of currentContext, and
        /// the save/cancel popup opens for the staged change.
        /// </summary>
        private void addSelectedTags_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.addTagToSelectedFiles(item);
            this.selectedItemTags.Items.Refresh();
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;

        }
        private void removeSelectedTags_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.removeTagFromSelectedFiles(item);
            this.selectedItemTags.Items.Refresh();
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;
        }

        /// <summary>
        /// Same lookup for the drop popup's list, acting on manualContext; no save/cancel popup is
        /// opened here.
        /// </summary>
        private void addSelectedTagsManualContext_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.addTagToSelectedFiles(item, this.manualContext);
            this.onTagDropListView.Items.Refresh();

        }
        /// <summary>
        /// Removes the tag from the popup's list first, then from every dropped file.
        /// </summary>
        private void removeSelectedTagsManualContext_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            manualContext.SelectedItems.Tags.Remove(item);
            this.onTagDropListView.Items.Refresh();

            this.removeTagFromSelectedFiles(item, this.manualContext);
        }
        /// <summary>
        /// Both helpers use currentContext when no context is given.
        /// </summary>
        private void addTagToSelectedFiles(TagUI tag, DataContext context = null)
        {
            if (context == null)
            {
                context = this.dcManager.currentContext;
            }
            context.SelectedItems.AddTagToAllFile(tag);

        }
        private void removeTagFromSelectedFiles(TagUI tag, DataContext context = null)
        {
            if (context == null)
            {
                context = this.dcManager.currentContext;
            }
            context.SelectedItems.removeTagFromSelectedFiles(tag);

        }

        /// <summary>
        /// Enter on a tag list uses its selected tag, like a double-click.
        /// </summary>
        private void allTagsLV_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ListView li = sender as ListView;
                if (li == null)
                {
                    return;
                }
                TagUI tagUI = li.SelectedItem as TagUI;
                if (tagUI == null)
                {
                    return;
                }
                this.MoveTagFromTagList(tagUI);
            }
        }

        /// <summary>
        /// Window-wide key handling: F5 refreshes the results and Escape focuses the input box.
        /// Keys coming from inside a noteControl stop here. Otherwise, with focus inside the
        /// window, the check passes whenever any one of allTagsLV, relatedTagsLV or newTagTB lacks
        /// focus, and focus moves to newTagTB.
        /// </summary>
        internal void manageKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.F5)
            {
                refreshCmdExecuted(sender, null);
            }
            if (e.Key == Key.Escape)
            {
                this.newTagTB.Focus();
            }

            if (FindAncestor<noteControl>((DependencyObject)e.OriginalSource) != null)
            {
                return;
            }

            if(this.IsKeyboardFocusWithin)
            {
                if (!allTagsLV.IsFocused || !relatedTagsLV.IsFocused || !newTagTB.IsFocused)
                {
                    this.newTagTB.Focus();
                }
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void setFocusInput()
        {
        }

        private void TryFocusAndSelectItem(ListView lv)
        {
            if (lv.SelectedItem == null && lv.Items.Count == 0)
            {
                lv.Focus();
                return;
            }
            if (lv.SelectedIndex < 0)
            {
                lv.SelectedIndex = 0;
            }

            ListViewItem lvi = (ListViewItem)lv.ItemContainerGenerator.ContainerFromIndex(lv.SelectedIndex);
            if (lvi != null)
            {
                lv.Focus();
                lv.ScrollIntoView(lvi);
                lvi.IsSelected = true;
                lvi.Focus();
                lv.InvalidateVisual();
            }
        }

        /// <summary>
        /// Dropping a tag on the auto-tags area adds it through addAutoTagToSelectedDir on
        /// currentContext's selected items, unless it is already present, and opens the save/cancel
        /// popup.
        /// </summary>
        private void autoTagsWP_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("XTTagData"))
            {
                TagUI tagUI = e.Data.GetData("XTTagData") as TagUI;
                if (this.dcManager.currentContext.SelectedItems.AutoTags.Contains(tagUI))
                {
                    return;
                }
                this.dcManager.currentContext.SelectedItems.addAutoTagToSelectedDir(tagUI);
                this.selectedItemAutoTags.Items.Refresh();
                this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;

            }
        }

        /// <summary>
        /// Same acceptance rule as DropList_DragEnter.
        /// </summary>
        private void autoTagsWP_DragEnter(object sender, DragEventArgs e)
        {
            if ((!e.Data.GetDataPresent("XTTagData"))
                ||
               sender == e.Source)
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Context-menu removal and addition of auto tags are staged on currentContext's selected
        /// items, then the save/cancel popup opens.
        /// </summary>
        private void removeSelectedAutoTags_Click(object sender, RoutedEventArgs e)
        {

            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.dcManager.currentContext.SelectedItems.removeAutoTagFromSelectedFiles(item);
            this.selectedItemAutoTags.Items.Refresh();
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;
        }

        private void addSelectedAutoTags_Click(object sender, RoutedEventArgs e)
        {
            var listViewItem = FindAncestor<ListViewItem>((DependencyObject)e.OriginalSource);
            var list = FindAncestor<ListView>((DependencyObject)e.OriginalSource);
            if ((listViewItem == null) || list == null)
            {
                return;
            }
            TagUI item = (TagUI)list.ItemContainerGenerator.ItemFromContainer(listViewItem);
            this.dcManager.currentContext.SelectedItems.addAutoTagToSelectedDir(item);
            this.selectedItemAutoTags.Items.Refresh();
            this.isSaveCancelPopup = this.saveCancelPopup.IsOpen = true;
        }

        /// <summary>
        /// Switches tabs according to whether treeViewPanel is visible.
        /// </summary>
        private void treeViewBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.treeViewPanel.Visibility != Visibility.Visible)
            {
                this.setTreeView();
            }
            else
            {
                this.setSearchView();
            }
        }

        /// <summary>
        /// Switches to the tree tab. It offers to save edits, then disables the search panel so
        /// MoveTagFromTagList stops adding search tags. treeContext becomes current and the details
        /// lists are rebound to its items, which are reloaded from eb_Tree when there are any.
        /// DetailViewVisible is applied last, so it decides the final visibility over the
        /// count-based value set just before.
        /// </summary>
        public void setTreeView()
        {
            CheckItemModification();
            this.search_GridRight.IsEnabled = false;
            this.dcManager.currentContext = this.treeContext;
            this.selectedItemAutoTags.ItemsSource = this.dcManager.currentContext.SelectedItems.AutoTags;
            this.selectedItemTags.ItemsSource = this.dcManager.currentContext.SelectedItems.Tags;
            if (this.dcManager.currentContext.SelectedItems.Items.Count > 0)
            {
                this.refreshDetails();
            }
            this.refreshAllList();
            if (this.dcManager.currentContext.SelectedItems.Items.Count > 0)
            {
                detailsView.Visibility = Visibility.Visible;
            }
            else
            {
                detailsView.Visibility = Visibility.Collapsed;
            }
            detailsView.IsEnabled = this.dcManager.currentContext.DetailViewEnabled;
            detailsView.Visibility = this.dcManager.currentContext.DetailViewVisible;
            autoTagsView.IsEnabled = this.dcManager.currentContext.AutoTagViewEnabled;
            autoTagsView.Visibility = this.dcManager.currentContext.AutoTagViewVisible;

        }

        /// <summary>
        /// Switches back to the search tab in the same way. It then queries Manager again for the
        /// chosen tags and, on the UI thread, adds to the results folder each returned file that is
        /// not already in Selection.Results.
        /// </summary>
        private void setSearchView()
        {
            CheckItemModification();
            this.search_GridRight.IsEnabled = true;
            this.dcManager.currentContext = this.searchContext;
            this.selectedItemAutoTags.ItemsSource = this.dcManager.currentContext.SelectedItems.AutoTags;
            this.selectedItemTags.ItemsSource = this.dcManager.currentContext.SelectedItems.Tags;
            if (this.dcManager.currentContext.SelectedItems.Items.Count > 0)
            {
                this.refreshDetails();
            }
            var files = Manager.Instance.GetFiles(this.searchContext.Selection.Tags.ToArray());
            var searchFiles = this.searchContext.Selection.Results.ToList();
            if (files != null)
            {
                foreach (var file in files.Except(searchFiles))
                {
                    if (files.Contains(file))
                    {
                        addToSearchResultsFolder(file.FullPath);
                    }
                }
            }

            this.refreshAllList();
            detailsView.IsEnabled = this.dcManager.currentContext.DetailViewEnabled;
            detailsView.Visibility = this.dcManager.currentContext.DetailViewVisible;
            autoTagsView.IsEnabled = this.dcManager.currentContext.AutoTagViewEnabled;
            autoTagsView.Visibility = this.dcManager.currentContext.AutoTagViewVisible;

        }
        private void refreshAllList()
        {
            this.selectedItemTags.Items.Refresh();
            this.selectedItemAutoTags.Items.Refresh();

        }
        /// <summary>
        /// Hovering either save button places the operations preview beside that button through
        /// OperationsGridCustomPlacement and fills it.
        /// </summary>
        private void SaveItemTagPopupBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            this.operationsGrid.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            this.operationsGrid.PlacementTarget = this.onTagDropPopup_SaveBtn;
            this.ShowOperationsGrid(sender, e);
        }

        private void SaveItemTagsBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            this.operationsGrid.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
            this.operationsGrid.PlacementTarget = this.SaveItemTagsBtn;
            this.ShowOperationsGrid(sender, e);
        }

        /// <summary>
        /// Previews what saving would change. It uses manualContext while the drop popup is open
        /// and currentContext otherwise, and shows nothing when that context has no unsaved edits.
        /// Each removed tag is listed once. Then each added tag's name is counted in both operation
        /// lists: a tag removed no more times than added leaves the remove list, and one added more
        /// times than removed enters the add list. Added on 3 files and removed on 1, it shows only
        /// under add; added 2 and removed 2, it shows in neither.
        /// </summary>
        private void ShowOperationsGrid(object sender, MouseEventArgs e)
        {
            DataContext context;
            if (this.onTagDropPopup.IsOpen)
            {
                context = this.manualContext;
            }
            else
            {
                context = this.dcManager.currentContext;
            }
            if (context.SelectedItems.Dirty() == false)
            {
                return;
            }

            List<TagUI> addOperationTagsParsed = new List<TagUI>();
            List<TagUI> removeOperationTagsParsed = new List<TagUI>();

            //If add operation has a remove op too
            //Add : keep in add list, and remove from remove list
            //Remove : ignore
            foreach (TagUI tagUI in context.SelectedItems.OperationsTags.RemoveOperations)
            {
                if (!removeOperationTagsParsed.Contains(tagUI))
                {
                    removeOperationTagsParsed.Add(tagUI);
                }
            }
            if (context.SelectedItems.OperationsTags.AddOperations.Count > 0)
            {
                foreach (TagUI tagUI in context.SelectedItems.OperationsTags.AddOperations)
                {
                    int nbAddOps = context.SelectedItems.OperationsTags.RemoveOperations.Count(t => t.Name == tagUI.Name);
                    int nbRemoveOps = context.SelectedItems.OperationsTags.AddOperations.Count(t => t.Name == tagUI.Name);

                    //Case where remove is only on some file
                    if (nbAddOps <= nbRemoveOps)
                    {
                        removeOperationTagsParsed.RemoveAll(t => t.Name == tagUI.Name);
                        if (nbAddOps < nbRemoveOps && addOperationTagsParsed.Contains(tagUI) == false)
                        {
                            addOperationTagsParsed.Add(tagUI);
                        }
                    }
                }
            }
            this.addOperationsTagsLV.ItemsSource = addOperationTagsParsed.OrderBy(t => t.Name);
            this.removeOperationsTagsLV.ItemsSource = removeOperationTagsParsed.OrderBy(t => t.Name);
            #region auto tagging operation display
            // Same reconciliation for auto-tag operations.
            List<TagUI> addOperationAutoTagsParsed = new List<TagUI>();
            List<TagUI> removeOperationAutoTagsParsed = new List<TagUI>();

            //If add operation has a remove op too
            //Add : keep in add list, and remove from remove list
            //Remove : ignore
            foreach (TagUI tagUI in context.SelectedItems.OperationsAutoTags.RemoveOperations)
            {
                if (!removeOperationAutoTagsParsed.Contains(tagUI))
                {
                    removeOperationAutoTagsParsed.Add(tagUI);
                }
            }
            foreach (TagUI tagUI in context.SelectedItems.OperationsAutoTags.AddOperations)
            {
                int nbAddOps = context.SelectedItems.OperationsAutoTags.RemoveOperations.Count(t => t.Name == tagUI.Name);
                int nbRemoveOps = context.SelectedItems.OperationsAutoTags.AddOperations.Count(t => t.Name == tagUI.Name);

                //Case where remove is only on some file
                if (nbAddOps <= nbRemoveOps)
                {
                    removeOperationAutoTagsParsed.RemoveAll(t => t.Name == tagUI.Name);
                    if (nbAddOps < nbRemoveOps && addOperationAutoTagsParsed.Contains(tagUI) == false)
                    {
                        addOperationAutoTagsParsed.Add(tagUI);
                    }
                }
            }

            this.addAutoOperationsTagsLV.ItemsSource = addOperationAutoTagsParsed.OrderBy(t => t.Name);
            this.removeAutoOperationsTagsLV.ItemsSource = removeOperationAutoTagsParsed.OrderBy(t => t.Name);

            #endregion
            #region operation popup visibility
            // A panel collapses when it has nothing to show. The add and remove tag panels also
            // count auto-tag operations, while the auto panels count only their own.
            if (addOperationTagsParsed.Count == 0 && addOperationAutoTagsParsed.Count == 0)
            {
                this.addOperationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.addOperationPanel.Visibility = Visibility.Visible;
            }
            if (addOperationTagsParsed.Count > 1)
            {
                this.addOperationPanelLabel.Text = "Tags :";
            }
            else
            {
                this.addOperationPanelLabel.Text = "Tags :";
            }


            if (removeOperationTagsParsed.Count == 0 && removeOperationAutoTagsParsed.Count == 0)
            {
                this.removeOperationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.removeOperationPanel.Visibility = Visibility.Visible;
            }
            if (removeOperationTagsParsed.Count > 1)
            {
                this.removeOperationPanelLabel.Text = "Tags :";
            }
            else
            {
                this.removeOperationPanelLabel.Text = "Tags :";
            }

            if (addOperationAutoTagsParsed.Count == 0)
            {
                this.addAutoOperationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.addAutoOperationPanel.Visibility = Visibility.Visible;
            }
            if (addOperationAutoTagsParsed.Count > 1)
            {
                this.addAutoOperationPanelLabel.Text = "AutoTags :";
            }
            else
            {
                this.addAutoOperationPanelLabel.Text = "AutoTags :";
            }


            if (removeOperationAutoTagsParsed.Count == 0)
            {
                this.removeAutoOperationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.removeAutoOperationPanel.Visibility = Visibility.Visible;
            }
            if (removeOperationAutoTagsParsed.Count > 1)
            {
                this.removeAutoOperationPanelLabel.Text = "AutoTags :";
            }
            else
            {
                this.removeAutoOperationPanelLabel.Text = "AutoTags :";
            }
            #endregion
            this.operationsGrid.IsOpen = true;


        }

        /// <summary>
        /// Leaving either save button hides the preview.
        /// </summary>
        private void SaveItemTagsBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            this.operationsGrid.IsOpen = false;
        }
        private void SaveItemTagsManualContextBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            this.operationsGrid.IsOpen = false;
        }

        private void refreshBtn_Click(object sender, RoutedEventArgs e)
        {
            this.ShowResults();
        }

        /// <summary>
        /// Dropping shell files on a tag's text block adds that one tag to each file and saves each
        /// immediately, outside the staged save/cancel flow, then refreshes the results.
        /// </summary>
        private void TextBlock_Drop(object sender, DragEventArgs e)
        {
            if (inDragDrop == true)
            {
                e.Handled = false;
                return;
            }
            TagUI tag = ((TextBlock)sender).DataContext as TagUI;
            if (tag == null)
            {
                return;
            }

            string[] formats = e.Data.GetFormats();
            foreach (string str in formats)
            {
                if (str == "Shell IDList Array")
                {
                    var files = ShellObjectCollection.FromDataObject((System.Runtime.InteropServices.ComTypes.IDataObject)e.Data);
                    foreach (var file in files)
                    {
                        FileMetaSystemInfo fileRes = Manager.Instance.TryGetFile(file);
                        fileRes.Tags.Add(tag);
                        fileRes.Save();
                    }
                    e.Handled = true;
                    ShowResults();
                    return;
                }
            }
            e.Handled = false;
        }

        /// <summary>
        /// Closes the drop popup without saving. It clears the remembered flag, re-enables the
        /// right dock and tag-list drops, resets manualContext, and sends the wizard back to its
        /// first step.
        /// </summary>
        private void onTagDropPopup_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.isOnTagPopupOpen = this.onTagDropPopup.IsOpen = false;
            base.Effect = null;
            this.dockPanelRight.IsEnabled = true;
            this.allTagsLV.AllowDrop = true;
            this.relatedTagsLV.AllowDrop = true;
            this.manualContext.Reset();
            if (this.HelpWizard.IsActive)
            {
                this.HelpWizard.FirstStep();
            }
        }

        /// <summary>
        /// Saves every dropped file in one batch, closes the popup and re-enables drops. Results
        /// refresh only when a search tag in play (the chosen ones, or mainSearch's if none are
        /// chosen) appears among the add or remove operations. Details are reloaded when a dropped
        /// file is also selected in currentContext. manualContext is reset last, after these checks
        /// have read its operations.
        /// </summary>
        private void onTagDropPopup_Save_Click(object sender, RoutedEventArgs e)
        {
            Manager.Instance.SaveFiles(this.manualContext.SelectedItems.Items.ToList());
            e.Handled = true;
            this.isOnTagPopupOpen = this.onTagDropPopup.IsOpen = false;
            this.dockPanelRight.IsEnabled = true;
            this.allTagsLV.AllowDrop = true;
            this.relatedTagsLV.AllowDrop = true;
            if (this.dcManager.currentContext.Selection.Tags.Count > 0)
            {
                foreach (TagUI tag in this.dcManager.currentContext.Selection.Tags)
                {
                    if (this.manualContext.SelectedItems.OperationsTags.AddOperations.Contains(tag)
                        || this.manualContext.SelectedItems.OperationsTags.RemoveOperations.Contains(tag))
                    {
                        this.ShowResults();
                        break;
                    }
                }
            }
            else
            {
                foreach (Tag tag in this.mainSearch.Tags)
                {
                    if (
                        this.manualContext.SelectedItems.OperationsTags.AddOperations.Contains(tag)
                        ||
                        this.manualContext.SelectedItems.OperationsTags.RemoveOperations.Contains(tag))
                    {
                        this.ShowResults();
                        break;
                    }
                }
            }
            foreach (FileMetaSystemInfo file in this.dcManager.currentContext.SelectedItems.Items)
            {
                if (this.manualContext.SelectedItems.Items.Contains(file))
                {
                    this.refreshDetails();
                    break;
                }
            }

            this.manualContext.Reset();
            if (this.HelpWizard.IsActive)
            {
                this.HelpWizard.AddTagToSelection();
            }
        }

        /// <summary>
        /// Rebuilds currentContext's selected items from its own browser's SelectedItems, without
        /// the ':' and parent checks of SelectedItems_CollectionChanged, then redraws both lists.
        /// </summary>
        private void refreshDetails()
        {
            this.dcManager.currentContext.SelectedItems.Items.Clear();
            foreach (ShellObject shellObject in ((ExplorerBrowser)this.dcManager.currentContext.Eb).SelectedItems)
            {
                FileMetaSystemInfo file = Manager.Instance.TryGetFile(shellObject);
                this.dcManager.currentContext.SelectedItems.Items.Add(file);
            }
            this.selectedItemAutoTags.Items.Refresh();
            this.selectedItemTags.Items.Refresh();
        }

        /// <summary>
        /// Dropping a tag on the popup's tag list adds it to every dropped file unless it is
        /// already listed.
        /// </summary>
        private void onTagDropListView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("XTTagData"))
            {

                TagUI tagUI = e.Data.GetData("XTTagData") as TagUI;
                if (this.manualContext.SelectedItems.Tags.Contains(tagUI))
                {
                    return;
                }
                this.manualContext.SelectedItems.AddTagToAllFile(tagUI);
                this.onTagDropListView.Items.Refresh();
            }
        }

        private void allTagsTab_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Replaces the default search's tags with the chosen ones and saves it. ShowResults and
        /// the next start use these tags when nothing is chosen.
        /// </summary>
        private void setSelectionAsDefault_Click(object sender, RoutedEventArgs e)
        {
            if (this.mainSearch != null)
            {
                this.mainSearch.Tags.Clear();
                this.mainSearch.Tags.AddRange(this.searchContext.Selection.Tags.ToArray());
                this.mainSearch.Save();
            }
        }

        /// <summary>
        /// Command handler for refresh; manageKeyDown also calls it on F5, passing null.
        /// </summary>
        private void refreshCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowResults();
        }

        private void resetCmdCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.resetSearch();
        }

        private void selectedTagsLV_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// When the WPF content gains keyboard focus, both hosted explorer browsers are told to
        /// give up UI activation.
        /// </summary>
        private void Window_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                this.eb.ExplorerBrowserControl.UIDeactivate();
                this.eb_Tree.ExplorerBrowserControl.UIDeactivate();
                this.setFocusInput();
            }
        }

        /// <summary>
        /// Index 1 is the tree tab and any other index the search tab. Changes made before
        /// Window_Loaded sets currentContext are ignored.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dcManager.currentContext == null)
            {
                return;
            }
            if (this.ViewTabControl.SelectedIndex == 1)
            {
                setTreeView();

            }
            else
            {
                setSearchView();
            }
        }


        /// <summary>
        /// Every edit to the box re-filters both tag lists.
        /// </summary>
        private void newTagTB_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.setListViewFilter();

        }

        private void Tools_Click(object sender, RoutedEventArgs e)
        {
            ToolsForm toolsForm = new ToolsForm();
            toolsForm.Owner = this;
            toolsForm.ShowDialog();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            AboutForm about = new AboutForm();
            about.Owner = this;
            about.ShowDialog();
        }

        /// <summary>
        /// Places the preview 23 units right of the target's right edge and raises it so the
        /// popup's middle sits 15 units below the target's top. For a popup 200 high the offset is
        /// 200/2 - 15 = 85, so its top is 85 above the target's top. The same placement is returned
        /// twice.
        /// </summary>
        public CustomPopupPlacement[] OperationsGridCustomPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double xMouseOffset = (popupSize.Height / 2) - 15;
            CustomPopupPlacement middleRight = new CustomPopupPlacement(new Point(targetSize.Width + 23, -xMouseOffset), System.Windows.Controls.Primitives.PopupPrimaryAxis.Horizontal);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { middleRight, middleRight };
            return ttplaces;

        }
        /// <summary>
        /// The drop popup goes 11 units left of the target's right edge and 5 units down.
        /// </summary>
        public CustomPopupPlacement[] onTagDropPopupPlacementCB(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement place1 = new CustomPopupPlacement(new Point(targetSize.Width - 11, 5), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { place1, place1 };
            return ttplaces;
        }

        /// <summary>
        /// The save/cancel popup goes 15 units left of the target's right edge, level with its top.
        /// </summary>
        public CustomPopupPlacement[] saveCancelPopupPlacementCB(Size popupSize, Size targetSize, Point offset)
        {
            CustomPopupPlacement place1 = new CustomPopupPlacement(new Point(targetSize.Width - 15, 0), System.Windows.Controls.Primitives.PopupPrimaryAxis.Vertical);
            CustomPopupPlacement[] ttplaces = new CustomPopupPlacement[] { place1, place1 };
            return ttplaces;
        }

        /// <summary>
        /// Pressing on the panel drags the window. DragMove throws when the left button is not
        /// down, and any failure is ignored.
        /// </summary>
        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove(); //IN FULLSCREEN DRAG DROP thing will create an exception
            }
            catch
            {
            }
        }

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Set by the close actions; Window_Deactivated closes the window when it is true.
        /// </summary>
        private bool closing;

        /// <summary>
        /// The close command does not close directly: it sets closing and sends a minimize, which
        /// WindowProc performs, and Window_Deactivated calls Close when the window deactivates.
        /// </summary>
        private void CloseCmdExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.closing = true;
            SendMessage(new HandleRef(this, m_hWnd), WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
        }

        public static RoutedCommand resetCmd = new RoutedCommand();
        public static RoutedCommand minimizeCmd = new RoutedCommand();
        /// <summary>
        /// Minimize and maximize are sent as WM_SYSCOMMAND, so a minimize goes through WindowProc's
        /// style change like any other minimize.
        /// </summary>
        public void Minimized_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SendMessage(new HandleRef(this, m_hWnd), WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
        }

        public static RoutedCommand maximizeCmd = new RoutedCommand();
        public void Maximized_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SendMessage(new HandleRef(this, m_hWnd), WM_SYSCOMMAND, new IntPtr(SC_MAXIMIZE), IntPtr.Zero);
        }

        /// <summary>
        /// Double-clicking the header switches between maximized and normal.
        /// </summary>
        private void Rectangle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }

        }

        /// <summary>
        /// Win32 SendMessage, used to send system commands to this window's own handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(HandleRef hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Hook on the window's messages. On minimize, WindowStyle is set to SingleBorderWindow
        /// before the window minimizes; on restore, the state becomes Normal, WindowStyle returns
        /// to None, and the input box gets focus. Both are marked handled, so default processing is
        /// skipped. Other system commands, such as maximize and close, pass through with handled
        /// left false.
        /// </summary>
        IntPtr WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                if (wParam.ToInt32() == SC_MINIMIZE)
                {
                    this.WindowStyle = WindowStyle.SingleBorderWindow;
                    this.WindowState = WindowState.Minimized;
                    handled = true;
                }
                else if (wParam.ToInt32() == SC_RESTORE)
                {
                    this.WindowState = WindowState.Normal;
                    this.WindowStyle = WindowStyle.None;
                    this.newTagTB.Focus();
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same close sequence as CloseCmdExecuted.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.closing = true;
            SendMessage(new HandleRef(this, m_hWnd), WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
        }

        /// <summary>
        /// Focusing the box clears it, and the resulting TextChanged shows all tags again.
        /// </summary>
        private void newTagTB_GotFocus(object sender, RoutedEventArgs e)
        {
            newTagTB.Text = "";
        }

        private void NewVersionTB_Click(object sender, RoutedEventArgs e)
        {
            AppAccess.OpenDownloadPage();
        }
        
        private void AddNoteBtn_Click(object sender, RoutedEventArgs e)
        {
            noteControl noteView = new noteControl();

            Note n = new Note();
            n.Tags.AddRange(this.mainSearch.Tags.ToArray());
            noteView.Note = n;
        }

        /// <summary>
        /// Opens the help form beside this window, or restores and activates the one already open.
        /// It is placed 10 units right of the window and moved left if it would pass the work
        /// area's right edge. Work area 1920, window Left 1000 and Width 800 give Left 1810; with
        /// help width 400, spaceLeft is 1920 - 2210 = -290, so Left becomes 1520.
        /// </summary>
        public void OpenHelpForm()
        {
            if (this._helpFormOpened == false)
            {
                this._helpForm = new HelpMainForm();
                this._helpForm.Owner = this;
                this._helpForm.Top = this.Top;
                this._helpForm.Left = this.Left + this.Width + 10;
                double spaceLeft = SystemParameters.WorkArea.Width - (this._helpForm.Left + this._helpForm.Width);
                if (spaceLeft < 0)
                {
                    this._helpForm.Left = this._helpForm.Left + spaceLeft;
                }

                this._helpForm.Show();
                this._helpFormOpened = true;
                this._helpForm.Closed += this.HelpFormClosed;
            }
            else
            {
                if (this._helpForm.WindowState == WindowState.Minimized)
                {
                    this._helpForm.WindowState = System.Windows.WindowState.Normal;
                }
                this._helpForm.Activate();
            }
        }

        private void HelpFormClosed(object sender, EventArgs e)
        {
            this._helpFormOpened = false;
        }

        /// <summary>
        /// Opens the details panels only when they are closed; if they are already open, nothing
        /// happens.
        /// </summary>
        public void OpenDetailsView()
        {
            if (detailsView.Width <= 0)
            {
                this.ToggleDetailsView();
            }
        }
        /// <summary>
        /// Whether the help form is showing. OpenHelpForm sets it and the form's Closed event
        /// clears it, so a closed form is replaced rather than activated.
        /// </summary>
        private bool _helpFormOpened = false;
        /// <summary>
        /// Resizing keeps the help windows aligned with this window.
        /// </summary>
        private void GlassWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._helpFormOpened)
            {
                this._helpForm.WindowLocationChanged();
            }
            if (this.HelpWizard.IsActive)
            {
                this.HelpWizard.WindowLocationChanged();
            }
        }




        #region ToolTips

        /// <summary>
        /// Builds a TooltipControl from the three texts, wraps it in a ToolTip, assigns that to
        /// target, and returns it.
        /// </summary>
        public static ToolTip CreateTooltip(FrameworkElement target, string title, string help, string helpadv)
        {
            TooltipControl ttc = new TooltipControl();
            ttc.Title = title;
            ttc.Help = help;
            ttc.HelpAdv = helpadv;

            ToolTip tooltip = new ToolTip() { Content = ttc };
            target.ToolTip = tooltip;
            return tooltip;
        }

        #endregion

        /// <summary>
        /// Repositions the wizard whenever the drop popup changes size.
        /// </summary>
        private void onTagDropPopup_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.HelpWizard.IsActive)
            {
                this.HelpWizard.WindowLocationChanged();
            }
        }
    }
}
