// Stand-in for the Notification.Wpf library, written for lorvaNia: the package is not served here.
// Toasts show in a window's NotificationArea, or in a small toast window of their own, and go
// away by themselves after a few seconds.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Notification.Wpf.Controls;

namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information,
        Success,
        Error,
    }

    public class NotificationManager
    {
        private static Window toastWindow;

        /// <summary>
        /// Shows the toast in the active window's NotificationArea named areaName, else in a toast
        /// window at the top right of the screen.
        /// </summary>
        public void Show(string title, string message, NotificationType type, string areaName)
        {
            var window = Application.Current?.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            var area = window != null ? FindArea(window, areaName) : null;
            if (area == null)
            {
                toastWindow ??= CreateToastWindow();
                area = (NotificationArea)toastWindow.Content;
                toastWindow.Show();
            }
            area.Show(title, message, type);
        }

        private static NotificationArea FindArea(DependencyObject parent, string areaName)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var area = child as NotificationArea;
                if (area != null && area.Name == areaName)
                {
                    return area;
                }
                area = FindArea(child, areaName);
                if (area != null)
                {
                    return area;
                }
            }
            return null;
        }

        private static Window CreateToastWindow()
        {
            var area = new NotificationArea();
            var window = new Window
            {
                Content = area,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                SizeToContent = SizeToContent.WidthAndHeight,
                Left = SystemParameters.WorkArea.Right - area.Width - 10,
                Top = SystemParameters.WorkArea.Top + 10,
            };
            area.Emptied += (s, e) =>
            {
                window.Close();
                toastWindow = null;
            };
            return window;
        }
    }
}

namespace Notification.Wpf.Controls
{
    public enum NotificationPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    /// <summary>
    /// The place where a window's toasts show, at most MaxItems at a time.
    /// </summary>
    public class NotificationArea : StackPanel
    {
        private NotificationPosition position;

        public NotificationArea()
        {
            Width = 300;
            Position = NotificationPosition.TopRight;
        }

        public event EventHandler Emptied;

        public int MaxItems { get; set; } = 5;

        public NotificationPosition Position
        {
            get => position;
            set
            {
                position = value;
                HorizontalAlignment = value.ToString().EndsWith("Right") ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                VerticalAlignment = value.ToString().StartsWith("Top") ? VerticalAlignment.Top : VerticalAlignment.Bottom;
            }
        }

        public void Show(string title, string message, NotificationType type)
        {
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White };
            text.Inlines.Add(new System.Windows.Documents.Run(title) { FontWeight = FontWeights.Bold });
            text.Inlines.Add(new System.Windows.Documents.LineBreak());
            text.Inlines.Add(message);
            var toast = new Border
            {
                Child = text,
                Margin = new Thickness(5),
                Padding = new Thickness(10),
                CornerRadius = new CornerRadius(4),
                Background = type == NotificationType.Error ? Brushes.Firebrick : type == NotificationType.Success ? Brushes.SeaGreen : Brushes.SteelBlue,
            };

            Children.Add(toast);
            while (Children.Count > MaxItems)
            {
                Children.RemoveAt(0);
            }

            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Children.Remove(toast);
                if (Children.Count == 0)
                {
                    Emptied?.Invoke(this, EventArgs.Empty);
                }
            };
            timer.Start();
        }
    }
}
