/*
 * Final onboarding page: loading notifies the view model, and Finish closes whichever window hosts
 * the page.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.Onboarding;

namespace ObroRia.App.Pages.Client.Onboarding
{
    public partial class OnboardingSuccess
    {
        protected OnboardingSuccessViewModel ViewModel => DataContext as OnboardingSuccessViewModel;

        public OnboardingSuccess()
        {
            InitializeComponent();
        }

        /**************************************************
         * Handlers.
         **************************************************/
        private void Page_Loaded(object sender,
                                 RoutedEventArgs e)
        {
            ViewModel.Loaded();
        }

        private void FinishButton_Click(object sender,
                                        RoutedEventArgs e)
        {
            // If the page has no hosting window, GetWindow returns null and nothing happens.
            Window.GetWindow(this)?.Close();
        }
    }
}
