/*
 * Builds, opens and tracks WPF help popups anchored to controls of a Search form. OpenPopup
 * creates a popup through CreatePopup when none is given, opens it and records it in the shared
 * list. CreatePopup fills a HelpStepControl and picks either centered placement or custom
 * placement with one of four callbacks. WindowLocationChanged repositions every recorded popup,
 * and CloseAllPopup closes them, empties the list and restores the form's auto-tag view from its
 * current context.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Reflection;

namespace X_Search
{
    public class HelpPopupManager
    {
        /// <summary>
        /// Form whose autoTagsView and dcManager are read by CloseAllPopup, so it must be set
        /// before that call.
        /// </summary>
        public Search HelpedForm { 
            get;
            set; 
        }

        /// <summary>
        /// Liste de Popups Actives du Manager.
        /// </summary>
        public List<Popup> Popups { get { return _popups; } }

        /// <summary>
        /// Holds every popup passed through OpenPopup, including a popup passed in more than once;
        /// only CloseAllPopup empties it, and the Popups property hands out this same list
        /// instance.
        /// </summary>
        private readonly List<Popup> _popups = new List<Popup>();

        /// <summary>
        /// Ouvre une popup contenant une aide.
        /// </summary>
        /// <param name="p">Instance de popup.S'il s'agit d'un nouvel element la valeur doit etre passé a NULL.</param>
        /// <param name="title">Titre de la Popup.</param>
        /// <param name="helptext">Texte d help de la popup.</param>
        /// <param name="target">L'element ciblé par Cette aide.</param>
        /// <param name="placementMode">Position de la popup sur l'element ciblé.</param>
        /// <param name="offset">Distance entre l'ecran et la l'element contenant l'aide.</param>
        public Popup OpenPopup(Popup p, string title, string helptext, Control target, PlacementMode placementMode, Point offset = new Point())
        {
            // A supplied popup is reused as is, so the title, text, target and placement arguments
            // are ignored for it.
            if (p == null)
                p = CreatePopup(title, helptext, target, placementMode, offset);
            p.IsOpen = true;

            Popups.Add(p);
            return p;
        }

        public Popup CreatePopup(string title, string helptext, Control target, PlacementMode placementMode, Point offset)
        {
           Popup p = new Popup();
           
            HelpStepControl h = new HelpStepControl
                                    {
                                        TitleLabel =
                                            {
                                                Content = title
                                            },
                                        HelpText =
                                            {
                                                Text = helptext
                                            }
                                    };
            // Fade animation only shows when AllowsTransparency is true.
            p.AllowsTransparency = true;
            p.PlacementTarget = target;
            p.PopupAnimation = PopupAnimation.Fade;
            p.FlowDirection = FlowDirection.LeftToRight;

            //Verifie le mode de placement et effectue les reglages nécessaires.
            if (placementMode == PlacementMode.Center)
            {
                p.Placement = placementMode;
            }
            else
            {
                // Every mode other than Center becomes Custom. Each offset adds both margins on
                // its axis plus the requested offset: left margin 5, right margin 10 and offset.X
                // 3 give HorizontalOffset 18. Modes other than the four sides get no callback and
                // no visible line.
                p.Placement = PlacementMode.Custom;
                p.HorizontalOffset = target.Margin.Left + target.Margin.Right + offset.X;
                p.VerticalOffset = target.Margin.Top + target.Margin.Bottom + offset.Y;

                // Each side shows the HelpStepControl line named for the opposite edge, the one
                // nearest the target.
                if (placementMode == PlacementMode.Top)
                {
                    h.bottomLine.Visibility = Visibility.Visible;
                    p.CustomPopupPlacementCallback = topCustomPlacement;
                }

                if (placementMode == PlacementMode.Right)
                {
                    h.leftLine.Visibility = Visibility.Visible;
                    p.CustomPopupPlacementCallback = rightCustomPlacement;
                }

                if (placementMode == PlacementMode.Left)
                {
                    h.rightLine.Visibility = Visibility.Visible;
                    p.CustomPopupPlacementCallback = LeftCustomPlacement;
                }

                if (placementMode == PlacementMode.Bottom)
                {
                    h.topLine.Visibility = Visibility.Visible;
                    p.CustomPopupPlacementCallback = bottomCustomPlacement;
                }
            }

            p.Child = h;
            // The popup is already open when returned, so OpenPopup's own IsOpen assignment
            // changes nothing for a new popup.
            p.IsOpen = true;

            return p;
        }

        /// <summary>
        /// Puts the popup fully left of the target and centered vertically on it, in coordinates
        /// relative to the target's top-left. With popup 200x100 and target 80x40,
        /// verticalAlignment is -30 and the point is (-200 - offset.X, -30 - offset.Y). The same
        /// placement is returned twice, so there is no fallback position.
        /// </summary>
        public CustomPopupPlacement[] LeftCustomPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double verticalAlignment = -(popupSize.Height - targetSize.Height) / 2;
            CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(-popupSize.Width - offset.X, verticalAlignment - offset.Y),
                                             PopupPrimaryAxis.Horizontal);

            return new[] { placement1, placement1 };
        }

        /// <summary>
        /// Same vertical centering as the left case, but x starts at the target's right edge
        /// (targetSize.Width).
        /// </summary>
        public CustomPopupPlacement[] rightCustomPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double verticalAlignment = -(popupSize.Height - targetSize.Height) / 2;
            CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(targetSize.Width - offset.X, verticalAlignment - offset.Y),
                                             PopupPrimaryAxis.Horizontal);

            return new[] { placement1, placement1 };
        }

        /// <summary>
        /// Centers the popup horizontally above the target. The second candidate, just below the
        /// target, is the one WPF tries when the first does not fit on screen.
        /// </summary>
        public CustomPopupPlacement[] topCustomPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double horizontalAlignment = -(popupSize.Width - targetSize.Width) / 2;
            CustomPopupPlacement placement1 =
                    new CustomPopupPlacement(new Point(horizontalAlignment - offset.X, -popupSize.Height - offset.Y),
                                             PopupPrimaryAxis.Vertical);
            CustomPopupPlacement placement2 =
                new CustomPopupPlacement(new Point(horizontalAlignment - offset.X,targetSize.Height-offset.Y),
                                         PopupPrimaryAxis.Vertical);

            return new[] { placement1, placement2 };
        }

        /// <summary>
        /// Centers the popup horizontally below the target and returns the same placement twice,
        /// with no alternative position.
        /// </summary>
        public CustomPopupPlacement[] bottomCustomPlacement(Size popupSize, Size targetSize, Point offset)
        {
            double horizontalAlignment = -(popupSize.Width - targetSize.Width) / 2;
            CustomPopupPlacement placement1 =
                new CustomPopupPlacement(new Point(horizontalAlignment - offset.X, targetSize.Height - offset.Y),
                                         PopupPrimaryAxis.Vertical);

            return new[] {placement1, placement1};
        }

        public void WindowLocationChanged()
        {
            foreach (Popup p in Popups)
            {
                if (p != null)
                {
                    // Calls Popup's non-public UpdatePosition through reflection so that each open
                    // popup recomputes its position after the window moves. Null entries are
                    // skipped.
                    MethodInfo mi = typeof(Popup).GetMethod("UpdatePosition", BindingFlags.Instance | BindingFlags.NonPublic);
                    mi.Invoke(p, null);
                }
            }
        }

        /// <summary>
        /// Ferme l'ensemble des popups actives du manager.
        /// Decharge la liste de Popups.
        /// </summary>
        public void CloseAllPopup()
        {
            // The auto-tag view is restored from dcManager.currentContext before the empty check,
            // so this runs even when no popup is open.
            HelpedForm.autoTagsView.Visibility = HelpedForm.dcManager.currentContext.AutoTagViewVisible;
            HelpedForm.autoTagsView.IsEnabled = HelpedForm.dcManager.currentContext.AutoTagViewEnabled;
            if (Popups.Count == 0)
                return;

            foreach (Popup p in Popups)
            {
                if (p != null)
                    p.IsOpen = false;
            }
            // Clearing drops the closed popups, so WindowLocationChanged no longer repositions
            // them.
            Popups.Clear();
        }
    }
}
