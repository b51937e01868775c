/*
 * Shows the help window's guided popups over the owning Search window, one set per help tab, each
 * pointing at a control of that window. Nothing exists until the first tab selection change, which
 * creates the HelpPopupManager, links it to the owner and the help wizard button, and then fills
 * the chosen tab. Each Show method first closes every managed popup, then opens its own. Some also
 * switch the owner to its details view so that their target controls are on screen. The host
 * window forwards activation, deactivation and moves through the public methods. A running help
 * wizard is stopped whenever the user changes tab.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.WindowsAPICodePack.Shell;
using X_Tagger.BL;
using WPFUserControls;
using System.Runtime.CompilerServices;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace X_Search
{
    /// <summary>
    /// Interaction logic for HelpMainForm.xaml
    /// </summary>
    public partial class HelpMainForm : Window
    {
        // Tag input box help
        private Popup _createTagStep1;
        /// <summary>
        /// Each popup field is handed to OpenPopup and replaced with the popup it returns, so later
        /// calls for the same help item pass in the previous one.
        /// </summary>
        private Popup _createTagStep2;

        // Associate tags with file help
        private Popup _tagFileDropOnTag;
        private Popup _tagFileDropOnSelection;
        private Popup _tagFileByDetails;

        // Auto tags help
        private Popup _autoTag;

        // Import tags help
        private Popup _import;

        // Search help
        private Popup _searchFiles;
        private Popup _selectedTags;
        private Popup _clearSearch;

        // Helper
        private HelpPopupManager _helpPopupManager;

        // Sections help
        private Popup _sectionSelection;
        private Popup _sectionSelectionTagPanel;
        private Popup _sectionDetails;
        private Popup _sectionInputBox;
        private Popup _sectionResults;


        public HelpMainForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reopens every popup the manager holds when the help window becomes active again. Null
        /// entries are skipped. Before any tab change there is no manager and nothing to show.
        /// </summary>
        public void WindowActivated()
        {
            if (_helpPopupManager == null)
                return;

            foreach (var popup in _helpPopupManager.Popups)
            {
                if (popup != null)
                    popup.IsOpen = true;
            }

        }
        /// <summary>
        /// Hides all popups without discarding them, so WindowActivated can bring the same set
        /// back. WPF popups draw in their own windows, so without this they would stay on screen
        /// over other windows.
        /// </summary>
        public void WindowDeactivated()
        {
            if (_helpPopupManager == null)
                return;

            foreach (var popup in _helpPopupManager.Popups)
            {
                if (popup != null)
                    popup.IsOpen = false;
            }

        }

        /// <summary>
        /// Closing the window closes its popups. They are separate popup windows and would
        /// otherwise outlive it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            if (_helpPopupManager == null)
                return;

            _helpPopupManager.CloseAllPopup();
        }


        /// <summary>
        /// Common first step of every section help page: it clears the previous popups and opens
        /// the details view, so that each anchor control on the Search form is present.
        /// </summary>
        private void ShowSectionsHelp(object sender, RoutedEventArgs e)
        {
            _helpPopupManager.CloseAllPopup();
            _helpPopupManager.HelpedForm.OpenDetailsView();
        }

        /// <summary>
        /// Calls OpenDetailsView again after closing the popups because selectedItemTags, the
        /// anchor, belongs to that view.
        /// </summary>
        private void ShowHelpDetailsView()
        {
            _helpPopupManager.CloseAllPopup();

            _helpPopupManager.HelpedForm.OpenDetailsView();

            _sectionDetails = _helpPopupManager.OpenPopup(_sectionDetails, "Details view",
                        "This view will show you the associated tags of the selected items in the results section",
                        _helpPopupManager.HelpedForm.selectedItemTags, PlacementMode.Right);
        }

        /// <summary>
        /// The results popup is opened from a new null popup and not from _sectionResults, so each
        /// call builds a new one. The tree view popup is not kept.
        /// </summary>
        private void ShowHelpSectionResults()
        {
            _helpPopupManager.CloseAllPopup();

            _sectionResults = _helpPopupManager.OpenPopup(null, "Results section",
                        "In the search view, this area will contain the items associated with the tags in the selection section",
                        _helpPopupManager.HelpedForm.resultsAnchor, PlacementMode.Center);

            _helpPopupManager.OpenPopup(null, "Tree view",
                        "In the tree view, you can navigate your computer and edit, in the details view, the tags association of the selected items",
                        _helpPopupManager.HelpedForm.treeViewAnchor, PlacementMode.Top);
        }

        /// <summary>
        /// Index 2 of the sections tabs: it points at the list of currently selected tags, with the
        /// popup below it.
        /// </summary>
        private void ShowHelpSelectionSection()
        {
            _helpPopupManager.CloseAllPopup();

            _sectionSelection = _helpPopupManager.OpenPopup(_sectionSelection, "Selection section",
                         "This section contain your current tags selection",
                         _helpPopupManager.HelpedForm.selectedTagsLV, PlacementMode.Bottom);
        }

        private void ShowHelpTagPanel()
        {
            _helpPopupManager.CloseAllPopup();

            _sectionSelectionTagPanel = _helpPopupManager.OpenPopup(_sectionSelectionTagPanel, "Tags panel",
                        "This section contain your tags. The \"related tags\" tab will contain the tags related to the tags in the selection section",
                        _helpPopupManager.HelpedForm.allTagsLV, PlacementMode.Top);
        }

        private void ShowHelpInputBox()
        {
            _helpPopupManager.CloseAllPopup();

            _sectionInputBox = _helpPopupManager.OpenPopup(_sectionInputBox, "Input box",
                        "You will create your tag and filter the tags in the tags panel by typing in this box",
                        _helpPopupManager.HelpedForm.newTagTB, PlacementMode.Bottom);
        }


        /// <summary>
        /// Two popups show the two steps at once: type into newTagTB, then press Enter or click
        /// createTagBtn.
        /// </summary>
        private void ShowTagHelp(object sender, RoutedEventArgs e)
        {
            _helpPopupManager.CloseAllPopup();

            _createTagStep1 = _helpPopupManager.OpenPopup(_createTagStep1, "Select the input box",
                        "Enter the tag (keyword) you wish to create in the input box",
                        _helpPopupManager.HelpedForm.newTagTB, PlacementMode.Bottom);
            _createTagStep2 = _helpPopupManager.OpenPopup(_createTagStep2, "Create the tag",
                        "Press Enter or click on the button to create your new tag",
                        _helpPopupManager.HelpedForm.createTagBtn, PlacementMode.Right);
        }

        /// <summary>
        /// Opens three popups together, one for each way of tagging a file: dropping on the tags
        /// panel, dropping on the selection list, or using the details view. The details view is
        /// opened first so that its anchor exists.
        /// </summary>
        private void ShowAssociateTagHelp(object sender, RoutedEventArgs e)
        {
            _helpPopupManager.CloseAllPopup();

            _helpPopupManager.HelpedForm.OpenDetailsView();

            _tagFileDropOnTag = _helpPopupManager.OpenPopup(_tagFileDropOnTag, "The tags panel",
                        "You can drop one or more item in the panel to edit their associated tags",
                        _helpPopupManager.HelpedForm.allTagsLV, PlacementMode.Top);
            _tagFileDropOnSelection = _helpPopupManager.OpenPopup(_tagFileDropOnSelection, "The selection section",
                        "You can drop a file here to automatically associate it with the selected tags",
                        _helpPopupManager.HelpedForm.selectedTagsLV, PlacementMode.Bottom);
            _tagFileByDetails = _helpPopupManager.OpenPopup(_tagFileByDetails, "The details view",
            	"Select items in the results section and edit their associated tags by dragging and dropping a tag from the tags panel",
            	_helpPopupManager.HelpedForm.selectedItemTags, PlacementMode.Right);
        }

        private void ShowAutoTagHelp(object sender, RoutedEventArgs e)
        {
            _helpPopupManager.CloseAllPopup();

            _helpPopupManager.HelpedForm.OpenDetailsView();

            // The auto tags view is made visible before the popup is placed on
            // selectedItemAutoTags.
            _helpPopupManager.HelpedForm.autoTagsView.Visibility = Visibility.Visible;

            _autoTag = _helpPopupManager.OpenPopup(_autoTag, "The details view",
            	"Select folders in the results section and edit their Auto tags by dragging and dropping a tag from the tags panel. The files, folders and applications created in the folders will automatically be associated with the tags in this section",
            	_helpPopupManager.HelpedForm.selectedItemAutoTags, PlacementMode.Left);
        }

        /// <summary>
        /// Points at the Tools button on the Search form. The import tool itself lives in another
        /// form.
        /// </summary>
        private void ShowImportHelp(object sender, RoutedEventArgs e)
        {
            _helpPopupManager.CloseAllPopup();

            _import = _helpPopupManager.OpenPopup(_import, "Import tag from a folder",
                        "In the tools and configuration form you will find the import tool that will let you tag files with the folder hierarchy they are in",
                        _helpPopupManager.HelpedForm.ToolsBtn, PlacementMode.Bottom);
        }


        #region Wizard

        /// <summary>
        /// Runs on every selection change of the main help tabs, including the first, which also
        /// sets everything up.
        /// </summary>
        private void TabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_helpPopupManager == null)
            {
                _helpPopupManager = new HelpPopupManager();
                // Owner is cast to Search, so this window must be shown with a Search form as its
                // owner or the cast throws.
                _helpPopupManager.HelpedForm = (Search)Owner;
                // Gives the wizard the label of this window's wizard button, so both windows share
                // one button text.
                _helpPopupManager.HelpedForm.HelpWizard.buttonLbl = WizardBtn;

                if (_helpPopupManager.HelpedForm.HelpWizard.IsActive)
                    WizardBtn.Text = "Stop the wizard";
            }
            // Stops a running wizard before tab help opens, so the wizard's popups and the tab's
            // popups are never shown together.
            TabItem_LostFocus(null, null);

            switch (HelpSectionTabControl.SelectedIndex)
            {
                // Tab 0 and tab 6 open no popups, so only the previous ones are closed. Any other
                // unlisted index leaves the popups as they are.
                case 0:
                    _helpPopupManager.CloseAllPopup();
                    break;
                case 1:
                    {// Sections help
                        SectionsTabControlSelectionChanged(null, null);
                        break;
                    }
                case 2:
                    { // Tag input box and Auto tag input box help
                        ShowTagHelp(null, null);
                        break;
                    }
                case 3:
                    { // Associate tags with file help
                        ShowAssociateTagHelp(null, null);
                        break;
                    }
                case 4:
                    { // Autotag help
                        ShowAutoTagHelp(null, null);
                        break;
                    }
                case 5:
                    { // Import help
                        ShowImportHelp(null, null);
                        break;
                    }
                case 6:
                    _helpPopupManager.CloseAllPopup();
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Also called directly with null arguments when the "Sections" tab (index 1) is chosen, so
        /// the nested tab's current page is shown at once. Indexes 0 to 4 map to input box, tags
        /// panel, selection, results and details. For any other index, only ShowSectionsHelp runs.
        /// </summary>
        private void SectionsTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowSectionsHelp(null, null);

            switch (SectionsHelpSectionTabControl.SelectedIndex)
            {
                case 0:
                    { // Input box help
                        ShowHelpInputBox();
                        break;
                    }
                case 1:
                    { // Tags panel help
                        ShowHelpTagPanel();
                        break;
                    }
                case 2:
                    { // Selection section help
                        ShowHelpSelectionSection();
                        break;
                    }
                case 3:
                    { // Results section help
                        ShowHelpSectionResults();
                        break;
                    }
                case 4:
                    { // Details view help
                        ShowHelpDetailsView();
                        break;
                    }
            }
        }


        /// <summary>
        /// Passes a move of the host window on to the manager. It does nothing while no tab change
        /// has created the manager yet.
        /// </summary>
        public void WindowLocationChanged()
        {
            if (_helpPopupManager == null)
                return;

            _helpPopupManager.WindowLocationChanged();
        }

        /// <summary>
        /// Toggles the wizard. If it is inactive, it is started. Otherwise its own popups are
        /// closed first and then IsActive is cleared, the same order that TabItem_LostFocus uses.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!_helpPopupManager.HelpedForm.HelpWizard.IsActive)
            {
                _helpPopupManager.HelpedForm.HelpWizard.StartWizard();
            }
            else
            {
                _helpPopupManager.HelpedForm.HelpWizard.PopupManager.CloseAllPopup();
                _helpPopupManager.HelpedForm.HelpWizard.IsActive = false;
            }
        }

        private void TabItem_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!_helpPopupManager.HelpedForm.HelpWizard.IsActive)
                return;

            _helpPopupManager.HelpedForm.HelpWizard.PopupManager.CloseAllPopup();
            _helpPopupManager.HelpedForm.HelpWizard.IsActive = false;
        }
        #endregion


    }


}
