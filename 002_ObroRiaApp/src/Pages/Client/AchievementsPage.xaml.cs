/*
 * Exposes the page's data context and its XAML-named share button, share popup and player image
 * through the abstract members of AchievementsPageBase; beyond loading its markup, the page adds
 * no logic of its own.
 */
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObroRia.App.Pages.Client
{
    public partial class AchievementsPage : AchievementsPageBase
    {
        protected override AchievementViewModel ViewModel
        {
            // The as cast yields null when DataContext is unset or of another type, rather than
            // throwing.
            get => this.DataContext as AchievementViewModel;
        }

        protected override Button ShareBearButton
        {
            get
            {
                return this.ShareThisBearButton;
            }
        }

        protected override System.Windows.Controls.Primitives.Popup ShareBearPopup
        {
            get
            {
                return this.ShareThisBearPopup;
            }
        }

        protected override Image ImageControlElement
        {
            get
            {
                return this.PlayerImage;
            }
        }

        public AchievementsPage()
        {
            this.InitializeComponent();
        }
    }
}
