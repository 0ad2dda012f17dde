using System.Windows;

namespace PwdiProjectPresentation.Messages
{
    /// <summary>
    /// Shows messages to the user; a host may set a Provider of its own.
    /// </summary>
    public class Ump
    {
        public static Ump Provider { get; set; } = new Ump();

        public virtual MessageBoxResult MsgBox(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, button, image);
        }
    }
}
