/*
 * Makes a Popup draggable by its content. Attach puts the element into the popup and hooks its
 * mouse events to a private instance that keeps the drag state. Button down captures the mouse and
 * records the pointer. Each move shifts the popup by the pointer delta, clamped to the host area,
 * and button up releases the capture.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace KoreanWar.PC.Views
{
    public class PopupDragDrop
    {
        private Popup popup;
        private FrameworkElement popupChild;

        private double mouseX;
        private double mouseY;
        private bool mouseCaptured;

        private PopupDragDrop()
        {
        }

        public static void Attach(Popup popup, FrameworkElement popupChild)
        {
            PopupDragDrop p = new PopupDragDrop()
            {
                popup = popup,
                popupChild = popupChild
            };

            popup.Child = popupChild;
            popupChild.MouseLeftButtonDown += p.MouseLeftButtonDown;
            popupChild.MouseLeftButtonUp += p.MouseLeftButtonUp;
            popupChild.MouseMove += p.MouseMove;
        }

        void MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseCaptured)
            {
                // GetPosition(null) is relative to the plugin root, which is the same space as the
                // host size used for clamping. A move from (100, 50) to (110, 45) adds 10 to
                // HorizontalOffset and subtracts 5 from VerticalOffset.
                var diffY = e.GetPosition(null).Y - this.mouseY;
                var diffX = e.GetPosition(null).X - this.mouseX;
                popup.VerticalOffset += diffY;
                popup.HorizontalOffset += diffX;
                if (popup.VerticalOffset < 0)
                    popup.VerticalOffset = 0;
                if (popup.HorizontalOffset < 0)
                    popup.HorizontalOffset = 0;
                // The upper limits are the host size minus the child size. They are applied after
                // the zero check, so when the child is larger than the host they win and the
                // offset ends up negative.
                var maxY = Application.Current.Host.Content.ActualHeight - popupChild.ActualHeight;
                if (popup.VerticalOffset > maxY)
                    popup.VerticalOffset = maxY;
                var maxX = Application.Current.Host.Content.ActualWidth - popupChild.ActualWidth;
                if (popup.HorizontalOffset > maxX)
                    popup.HorizontalOffset = maxX;

                mouseY = e.GetPosition(null).Y;
                mouseX = e.GetPosition(null).X;
            }
        }

        void MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            popupChild.ReleaseMouseCapture();
            mouseCaptured = false;
            mouseY = 0;
            mouseX = 0;
        }

        void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            popupChild.CaptureMouse();
            mouseCaptured = true;
            mouseY = e.GetPosition(null).Y;
            mouseX = e.GetPosition(null).X;
        }
    }
}
