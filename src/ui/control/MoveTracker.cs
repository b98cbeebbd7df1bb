/*
 * Drags one pin with the left mouse button. Create one per drag and forward button-down, move and
 * button-up in that order. Button-down records the start point and the grab offset. Moves wait for
 * the system drag threshold, then capture the mouse and move the pin, and button-up releases the
 * capture. OldPosition and NewPosition let the caller record the move, and Handled tells a drag
 * from a plain click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CytoDetectViewer.ui.control
{
    /// <summary>
    /// 左ドラッグでピンを動かす。一回のドラッグごとに作り、移動前後の位置を持つ
    /// </summary>
    public class MoveTracker
    {
        private readonly Canvas canvas;
        private Point startOnScreen;
        private Vector grabOffset;

        public Pin Target { get; private set; }

        public Point OldPosition { get; private set; }

        public Point NewPosition { get; private set; }

        /// <summary>
        /// 実際にピンを動かしたら true
        /// </summary>
        public bool Handled { get; private set; }

        public MoveTracker(Canvas canvas, Pin target)
        {
            this.canvas = canvas;
            Target = target;
        }

        public void OnMouseButtonDown(MouseButtonEventArgs e)
        {
            // Taken relative to the root element rather than the canvas, so the threshold test is
            // in window units, independent of the canvas's own transform.
            startOnScreen = e.GetPosition(null);
            // 掴んだ点とピン中心のずれを保ち、ピンが跳ばないようにする
            grabOffset = Target.Position - e.GetPosition(canvas);
            // Both positions start equal, so a click without a drag reports no move.
            OldPosition = Target.Position;
            NewPosition = Target.Position;
            Handled = false;
        }

        public void OnMouseMove(MouseEventArgs e)
        {
            // Moves after the button is released are ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            // クリックの手ぶれで動かないよう、画面上でドラッグ距離を超えてから動かす
            Vector delta = e.GetPosition(null) - startOnScreen;
            // Once the drag has started, the threshold no longer applies, so small movements keep
            // moving the pin.
            if (!Handled && Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }
            if (!Handled)
            {
                Handled = true;
                // Capture on the pin keeps move events coming to it even when the cursor gets
                // ahead of the pin or leaves the canvas.
                Target.CaptureMouse();
            }
            // Pin center at (100,100) grabbed at (103,100) gives an offset of (-3,0); the mouse at
            // (150,120) then puts the pin at (147,120).
            Target.Position = e.GetPosition(canvas) + grabOffset;
            NewPosition = Target.Position;
        }

        public void OnMouseButtonUp(MouseButtonEventArgs e)
        {
            // Capture is released only if this drag took it; a plain click leaves capture alone.
            if (Handled)
            {
                Target.ReleaseMouseCapture();
            }
        }
    }
}
