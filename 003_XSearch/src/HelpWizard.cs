/*
 * Runs a guided tour of the Search window by opening help popups beside its controls through a
 * HelpPopupManager. Each step method except FirstStep first closes every open popup and then opens
 * its own, so only one step's hints show at a time. The constructor hands the Search window to the
 * manager as HelpedForm, which the steps and window-move handling rely on. IsActive records
 * whether the tour runs and keeps an optional button label in step with it. CloseWizard ends or
 * restarts the tour through a delayed dialog, and the activation helpers hide and reshow the
 * popups along with the window.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

#endregion

namespace X_Search
{
    public class HelpWizard : FrameworkElement
    {
        #region Constructor

        public HelpWizard(Search searchForm)
        {
            _searchForm = searchForm;
            // This must happen before any step runs, because AddTagToFile, AddTagToSelection and
            // EditAssociationInDetailsView reach the window through PopupManager.HelpedForm rather
            // than _searchForm.
            PopupManager.HelpedForm = _searchForm;
        }

        #endregion

        #region Fields

        public static readonly DependencyProperty WizBtnLabelProperty = DependencyProperty.Register("WizBtnLabel", typeof(string), typeof(HelpMainForm));
        /// <summary>
        /// Optional label of the wizard button; while it is null, IsActive changes no text.
        /// </summary>
        public TextBlock buttonLbl { get; set; }

        private readonly Search _searchForm;
        private bool _isActive;
        private readonly HelpPopupManager _popupManager = new HelpPopupManager();
        private string _wizBtnLabel = "Start the wizard";

        #endregion

        #region Methods

        public void StartWizard()
        {
            // Setting the property rather than the field also switches buttonLbl to the stop text.
            IsActive = true;

            // Clear up the selection panel
            _searchForm.dcManager.currentContext.Selection.Tags.Clear();

            //Restore the all tags panel to "Recently Used" mode
            _searchForm.tagsList.SelectedIndex = 0;

            FirstStep();
        }

        public void FirstStep()
        {
            // Show Help Panels
            PopupManager.OpenPopup(null, "Create a tag", "Type a tag (keyword) you would like to associate to files, folders or applications", _searchForm.createTagBtn, PlacementMode.Right, new Point());
            // Both popups open without closing earlier ones. The Point places the second popup 60
            // units below its default position beside allTagsLV.
            PopupManager.OpenPopup(null, "Drop a file in the tags panel", "Drop a files, folders or applications in the tags panel to open the edit form", _searchForm.allTagsLV, PlacementMode.Right, new Point(0, 60));
        }

        public void AddTagToFile()
        {
            PopupManager.CloseAllPopup();

            //in the tag panel
            PopupManager.OpenPopup(null, "Drop a file in the tag panel", "Drop a files, folders or applications in the tags panel to open the edit form", _searchForm.allTagsLV, PlacementMode.Top, new Point());

            // The window switches to the details view and selects the tree view tab before the
            // second popup is anchored to resultsTopAnchor.
            PopupManager.HelpedForm.OpenDetailsView();
            PopupManager.HelpedForm.treeViewPanel.IsSelected = true;
            //or in details view
            PopupManager.OpenPopup(null, "or select an item", "Select the files, folders or applications you wish to edit their tags association", _searchForm.resultsTopAnchor, PlacementMode.Top, new Point());


        }

        public void AddTagToSelection()
        {
            PopupManager.CloseAllPopup();

            // Switches back to the search tab before the two popups are anchored to the tags list
            // and the selection list.
            PopupManager.HelpedForm.searchViewPanel.IsSelected = true;

            // double click to open the selection
            PopupManager.OpenPopup(null, "Double-Click a tag", "Double-Click on a tag to add it to the selection section and launch a search", _searchForm.allTagsLV, PlacementMode.Top, new Point());

            //Drop to open the selection
            PopupManager.OpenPopup(null, "Drop a tag", "Drop a tag from the tags panel to launch a search", _searchForm.selectedTagsLV, PlacementMode.Bottom, new Point());
        }

        internal void WindowLocationChanged()
        {
            // Forwards window moves to the manager, which holds the popups anchored to this
            // window's controls.
            PopupManager.WindowLocationChanged();
        }

        public void CreateTagOnDrop()
        {
            PopupManager.CloseAllPopup();
            //create the tag
            PopupManager.OpenPopup(null, "Create a tag", "Type a tag (keyword) you would like to associate to files, folders or applications", _searchForm.createTagBtn, PlacementMode.Right, new Point());
            //save
            PopupManager.OpenPopup(null, "Save the modifications", "Click on the + to save your modifications. The specific modifications made will be shown when your mouse will be over it", _searchForm.onTagDropPopup_SaveBtn, PlacementMode.Bottom, new Point(0, -20));
        }

        public void EditAssociationInDetailsView()
        {
            PopupManager.CloseAllPopup();
            PopupManager.OpenPopup(null, "The details view", "Edit the associated tags by dragging and dropping a tag from the tags panel", PopupManager.HelpedForm.selectedItemTags, PlacementMode.Top, new Point());
        }

        public void OnShowResults()
        {
            PopupManager.CloseAllPopup();
            PopupManager.OpenPopup(null, "Search view", "In this view, you will find the items associated with all the tags in the selection section", _searchForm.resultsTopAnchor, PlacementMode.Top, new Point());
        }

        public void CloseWizard()
        {
            var wizardEndForm = new WizardEndForm { Owner = _searchForm };
            // The end dialog appears 2.5 seconds after this call, and the last step's popups stay
            // visible in the meantime.
            var popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(2500);
            popupTimer.Tick += delegate {
                    // The timer has to stop first: ShowDialog runs a nested message loop, and a
                    // running timer would tick again inside it and open more dialogs.
                    popupTimer.Stop();
                    wizardEndForm.ShowDialog();
                    PopupManager.CloseAllPopup();
                    // A null result, meaning the dialog closed without a choice, or a false result
                    // ends the tour. Only true restarts it through StartWizard, which leaves
                    // IsActive true.
                    if (wizardEndForm.DialogResult != null)
                    {
                        if (wizardEndForm.DialogResult.Value)
                        {
                            StartWizard();
                            return;
                        }
                    }
                    IsActive = false;
                };
            popupTimer.Start();
        }

        #endregion

        #region Properties

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                // For example, setting true shows "Stop the wizard" on the label.
                if (buttonLbl != null) buttonLbl.Text = _isActive ? "Stop the wizard" : "Start the wizard";
            }
        }

        public string WizBtnLabel
        {
            // Returns the initial text only; nothing in this class assigns _wizBtnLabel again.
            get { return _wizBtnLabel; }
        }

        public HelpPopupManager PopupManager
        {
            get { return _popupManager; }
        }

        #endregion

        #region Helpers

        public void WindowDeactivated()
        {
            // Hides every popup the manager holds while the window is inactive, and
            // WindowActivated reopens them when it becomes active again.
            foreach (Popup popup in PopupManager.Popups)
            {
                popup.IsOpen = false;
            }
        }

        public void WindowActivated()
        {
            foreach (Popup popup in PopupManager.Popups)
            {
                popup.IsOpen = true;
            }
        }

        #endregion
    }
}
