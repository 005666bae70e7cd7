/*
 * Sets the notification title to the given name followed by " two-step code".
 */
using System.Windows;

namespace ObroRia.App.Pages.Notifications
{
    public partial class OTPCopiedNotificationPage
    {
        public OTPCopiedNotificationPage(string name)
        {
            InitializeComponent();
            TitleText.Text = name + " two-step code";
        }
    }
}
