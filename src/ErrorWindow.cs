/*
 * Shows why the app failed to start: the message, and the details in a read-only text box that
 * scrolls.
 */
using System.Windows;
using System.Windows.Controls;

namespace Com.Lego.Flipper.Windows
{
    public class ErrorWindow : Window
    {
        /// <summary>
        /// The message wraps inside an 8-pixel margin above the details.
        /// </summary>
        private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(8) };
        /// <summary>
        /// Being read-only, the box still lets the user select and copy the details; scroll bars
        /// show only when the text overflows.
        /// </summary>
        private readonly TextBox _details = new TextBox
        {
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            Margin = new Thickness(8)
        };

        public ErrorWindow()
        {
            Title = "Error";
            Width = 640;
            Height = 400;
            var panel = new DockPanel();
            // Only the message is docked; the details box, added last, fills the remaining space
            // because a DockPanel fills with its last child by default.
            DockPanel.SetDock(_message, Dock.Top);
            panel.Children.Add(_message);
            panel.Children.Add(_details);
            Content = panel;
        }

        /// <summary>
        /// Message and Details pass straight through to the controls, so they can be set before or
        /// after the window is shown.
        /// </summary>
        public string Message
        {
            get { return _message.Text; }
            set { _message.Text = value; }
        }

        public string Details
        {
            get { return _details.Text; }
            set { _details.Text = value; }
        }
    }
}
