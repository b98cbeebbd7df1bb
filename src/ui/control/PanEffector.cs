/*
 * Pans a ScrollViewer when the left button is dragged. Create one per drag and forward
 * button-down, move and button-up in that order. Button-down records the start point and scroll
 * offsets. Each move sets the offsets from those start values by the total mouse travel, so no
 * error builds up over the moves. Mouse capture goes to the canvas once the drag threshold is
 * passed, and Handled tells a drag from a click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CytoDetectViewer.ui.control
{
    /// <summary>
    /// 左ドラッグでスクロールビューアを動かす（パン）。一回のドラッグごとに作る
    /// </summary>
    public class PanEffector
    {
        private readonly ScrollViewer scrollViewer;
        private readonly Canvas canvas;
        private Point start;
        private double startHorizontalOffset;
        private double startVerticalOffset;

        /// <summary>
        /// 実際にドラッグして動かしたら true
        /// </summary>
        public bool Handled { get; private set; }

        public PanEffector(ScrollViewer scrollViewer, Canvas canvas)
        {
            this.scrollViewer = scrollViewer;
            this.canvas = canvas;
        }

        public void OnMouseButtonDown(MouseButtonEventArgs e)
        {
            // スクロールで動かないスクロールビューア基準で位置を覚える
            start = e.GetPosition(scrollViewer);
            // The start offsets are kept so that each move works from the origin rather than from
            // the previous move.
            startHorizontalOffset = scrollViewer.HorizontalOffset;
            startVerticalOffset = scrollViewer.VerticalOffset;
            Handled = false;
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // Measured against the ScrollViewer because a point on the scrolled content would
            // shift with each scroll and feed back into delta.
            Vector delta = e.GetPosition(scrollViewer) - start;
            // クリックの手ぶれはドラッグとみなさない
            if (!Handled && Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            if (!Handled)
            {
                Handled = true;
                // Capture on the canvas keeps move events coming when the cursor leaves it.
                canvas.CaptureMouse();
            }
            // Subtracting makes the content follow the cursor: dragging 40 right from offset 200
            // gives 160. ScrollViewer limits offsets outside its range.
            scrollViewer.ScrollToHorizontalOffset(startHorizontalOffset - delta.X);
            scrollViewer.ScrollToVerticalOffset(startVerticalOffset - delta.Y);
        }

        public void OnMouseButtonUp(MouseButtonEventArgs e)
        {
            if (Handled)
            {
                // Released only if it was captured above, so a plain click leaves capture alone.
                canvas.ReleaseMouseCapture();
            }
        }
    }
}
