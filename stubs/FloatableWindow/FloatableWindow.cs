// A small replacement for FloatableWindow, a community Silverlight control (a window that floats over
// a panel of the page without blocking it), which no package registry serves. It has only what
// KoreanWar.PC calls (ReadArticle, ReadEBook, Controls/FloatableWindow1, Controls/ProgressWindow):
// Title, ResizeMode, HorizontalOffset/VerticalOffset, ParentLayoutRoot, Closing, Show() and Close().
// It is compiled into the Silverlight application.
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    /// <summary>
    /// Whether a FloatableWindow shows a resize grip (Silverlight has no such enum of its own).
    /// </summary>
    public enum ResizeMode { NoResize, CanResize }
}

namespace System.Windows.Controls
{
    public class FloatableWindow : ContentControl
    {
        private Panel host;
        private Border chrome;
        private Grid body;

        public string Title { get; set; }
        public ResizeMode ResizeMode { get; set; }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        /// <summary>
        /// The panel that the window is placed in by Show().
        /// </summary>
        public Panel ParentLayoutRoot { get; set; }

        /// <summary>
        /// Raised by Close(); setting Cancel keeps the window open.
        /// </summary>
        public event EventHandler<CancelEventArgs> Closing;

        /// <summary>
        /// Puts the window, inside a title bar and border, at (HorizontalOffset, VerticalOffset) of
        /// ParentLayoutRoot.
        /// </summary>
        public void Show()
        {
            if (chrome != null || ParentLayoutRoot == null)
                return;
            host = ParentLayoutRoot;

            Grid bar = new Grid { Background = new SolidColorBrush(Colors.LightGray) };
            bar.ColumnDefinitions.Add(new ColumnDefinition());
            bar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            bar.Children.Add(new TextBlock { Text = Title ?? string.Empty, FontWeight = FontWeights.Bold, Margin = new Thickness(6, 3, 6, 3), VerticalAlignment = VerticalAlignment.Center });
            Button close = new Button { Content = "X", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
            close.Click += (s, e) => Close();
            Grid.SetColumn(close, 1);
            bar.Children.Add(close);
            Track(bar, (dx, dy) =>
            {
                HorizontalOffset += dx;
                VerticalOffset += dy;
                chrome.Margin = new Thickness(HorizontalOffset, VerticalOffset, 0, 0);
            });

            body = new Grid();
            body.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            body.RowDefinitions.Add(new RowDefinition());
            body.Children.Add(bar);
            Grid.SetRow(this, 1);
            body.Children.Add(this);
            if (ResizeMode == ResizeMode.CanResize)
            {
                Border grip = new Border { Width = 12, Height = 12, Background = new SolidColorBrush(Colors.DarkGray), Cursor = Cursors.SizeNWSE, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
                Grid.SetRow(grip, 1);
                body.Children.Add(grip);
                Track(grip, (dx, dy) =>
                {
                    Width = Math.Max(60, (double.IsNaN(Width) ? ActualWidth : Width) + dx);
                    Height = Math.Max(40, (double.IsNaN(Height) ? ActualHeight : Height) + dy);
                });
            }

            chrome = new Border
            {
                Child = body,
                Background = new SolidColorBrush(Colors.White),
                BorderBrush = new SolidColorBrush(Colors.Gray),
                BorderThickness = new Thickness(1),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(HorizontalOffset, VerticalOffset, 0, 0)
            };
            host.Children.Add(chrome);
        }

        /// <summary>
        /// Raises Closing and, unless it is cancelled, takes the window off its panel.
        /// </summary>
        public void Close()
        {
            if (Closing != null)
            {
                CancelEventArgs args = new CancelEventArgs();
                Closing(this, args);
                if (args.Cancel)
                    return;
            }
            if (chrome != null)
            {
                host.Children.Remove(chrome);
                body.Children.Remove(this);
                chrome = null;
            }
        }

        /// <summary>
        /// Dragging handle with the left button calls onMove with how far the mouse moved since the
        /// last call, in pixels of the panel.
        /// </summary>
        private void Track(UIElement handle, Action<double, double> onMove)
        {
            bool dragging = false;
            Point last = new Point();
            handle.MouseLeftButtonDown += (s, e) => { dragging = handle.CaptureMouse(); last = e.GetPosition(host); };
            handle.MouseMove += (s, e) =>
            {
                if (!dragging)
                    return;
                Point p = e.GetPosition(host);
                onMove(p.X - last.X, p.Y - last.Y);
                last = p;
            };
            handle.MouseLeftButtonUp += (s, e) => handle.ReleaseMouseCapture();
            handle.LostMouseCapture += (s, e) => dragging = false;
        }
    }
}
