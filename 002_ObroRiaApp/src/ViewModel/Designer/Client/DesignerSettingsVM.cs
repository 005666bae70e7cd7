/*
 * Returns a constant version string and a constant account email.
 */
namespace ObroRia.App.ViewModel.Designer.Client
{
    internal class DesignerSettingsVM
    {
        public string Version => "1.0.2.0";
        public string Email => "demo.user@company.example";
    }
}
