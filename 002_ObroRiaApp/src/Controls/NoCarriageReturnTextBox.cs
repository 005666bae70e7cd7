using System.Windows.Controls;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// A multi-line notes box. Windows types a line break as "\r\n"; the note limit counts it as
    /// one character, so TextLength leaves the carriage returns out.
    /// </summary>
    public class NoCarriageReturnTextBox : TextBox
    {
        public NoCarriageReturnTextBox()
        {
            AcceptsReturn = true;
            AcceptsTab = false;
        }

        /// <summary>
        /// The length of Text without its carriage returns: "a\r\nb" is 3.
        /// </summary>
        public int TextLength()
        {
            return (Text ?? string.Empty).Replace("\r", string.Empty).Length;
        }
    }
}
