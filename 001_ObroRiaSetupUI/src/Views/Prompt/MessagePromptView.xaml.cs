using Microsoft.Deployment.WindowsInstaller;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI.Views.Prompt
{
    /// <summary>
    /// Interaction logic for MessagePromptView.xaml
    /// </summary>
    public partial class MessagePromptView : UserControl
    {
        /// <summary>
        /// Holds no logic. The view is defined by its XAML alone.
        /// </summary>
        public MessagePromptView()
        {
            this.InitializeComponent();
        }
    }
}
