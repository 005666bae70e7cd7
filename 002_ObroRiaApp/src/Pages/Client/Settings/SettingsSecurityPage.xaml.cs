/*
 * Keeps a text label describing the auto-lock timeout in step with a slider, formatting
 * ViewModel.LockMinutes with a singular or plural resource string.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using ObroRia.ViewModels.Client.Settings;
using ObroRia.ViewModels.Resources;

namespace ObroRia.App.Pages.Client.Settings
{
    public partial class SettingsSecurityPage : Page
    {
        private SettingsSecurityViewModel ViewModel { get { return DataContext as SettingsSecurityViewModel; } }

        public SettingsSecurityPage()
        {
            InitializeComponent();
        }

        private void RangeBase_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            // ValueChanged can fire during InitializeComponent, before the named text block
            // exists, hence the null check.
            if (SliderOutput != null)
            {
                UpdateSliderOutput();
            }
        }

        private void UpdateSliderOutput()
        {
            // For example, 1 uses the singular string and 5 the plural one, with the number
            // substituted into either.
            SliderOutput.Text = String.Format(ViewModel.LockMinutes == 1 ? Strings.LockMinute : Strings.LockMinutes, ViewModel.LockMinutes);
        }

        private void SettingsSecurityPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fills the label for the initial value, since any earlier ValueChanged may have been
            // skipped.
            UpdateSliderOutput();
        }
    }
}
