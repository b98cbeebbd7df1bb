/*
 * Zooms the scroll viewer's content by storing one factor and applying it as a LayoutTransform, so
 * the scroll extents grow with it. Fit picks the largest factor at which the canvas's unscaled
 * Width and Height both fit the viewport. OnMouseWheel multiplies the factor per wheel notch, then
 * re-scrolls so the content point under the pointer stays under it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CytoDetectViewer.ui.control
{
    /// <summary>
    /// スクロールビューアの中身（背景画像とキャンバスを重ねた Grid）を LayoutTransform で拡大縮小する
    /// </summary>
    public class ZoomEffector
    {
        /// <summary>
        /// Every assignment to Zoom is clamped to [0.05, 20], so 25 becomes 20 and 0.01 becomes
        /// 0.05.
        /// </summary>
        private const double MIN_ZOOM = 0.05;
        private const double MAX_ZOOM = 20.0;
        /// <summary>
        /// Factor for one standard wheel notch of delta 120.
        /// </summary>
        private const double WHEEL_STEP = 1.2;

        private readonly ScrollViewer scrollViewer;
        private readonly Canvas canvas;
        private double zoom = 1.0;

        public ZoomEffector(ScrollViewer scrollViewer, Canvas canvas)
        {
            this.scrollViewer = scrollViewer;
            this.canvas = canvas;
        }

        /// <summary>
        /// 倍率（1.0 = 100%）
        /// </summary>
        public double Zoom
        {
            get { return zoom; }
            set
            {
                zoom = Math.Max(MIN_ZOOM, Math.Min(MAX_ZOOM, value));
                ((FrameworkElement)scrollViewer.Content).LayoutTransform = new ScaleTransform(zoom, zoom);
            }
        }

        /// <summary>
        /// 画像全体がビューに収まる倍率にする
        /// </summary>
        public void Fit()
        {
            // 初回レイアウト前はビューポートの大きさが 0 なので、ビューア自体の大きさを使う
            double width = scrollViewer.ViewportWidth > 0 ? scrollViewer.ViewportWidth : scrollViewer.ActualWidth;
            double height = scrollViewer.ViewportHeight > 0 ? scrollViewer.ViewportHeight : scrollViewer.ActualHeight;
            // A viewport of 800×600 and a canvas of 1600×900 give min(0.5, 0.667) = 0.5; a zero
            // canvas size gives infinity, which the clamp turns into 20.
            Zoom = Math.Min(width / canvas.Width, height / canvas.Height);
            scrollViewer.ScrollToHorizontalOffset(0.0);
            scrollViewer.ScrollToVerticalOffset(0.0);
        }

        /// <summary>
        /// マウス位置を中心にホイールで拡大縮小する
        /// </summary>
        public void OnMouseWheel(MouseWheelEventArgs e)
        {
            var content = (FrameworkElement)scrollViewer.Content;
            // 変換前の中身の座標と、ビューポート上の位置を覚えておく
            Point onContent = e.GetPosition(content);
            Point onViewer = e.GetPosition(scrollViewer);
            // Delta 120 gives ×1.2, −120 gives ÷1.2 and 240 gives ×1.44; zoom holds the clamped
            // result afterwards, which the offsets below use.
            Zoom = zoom * Math.Pow(WHEEL_STEP, e.Delta / 120.0);
            // Layout must run so the scroll extent reflects the new transform; without it the
            // offsets below would be limited to the old extent.
            scrollViewer.UpdateLayout();
            // The content point scaled by zoom is scrolled to the pointer's viewport offset:
            // content x 100 at zoom 2 with the pointer at 50 gives offset 150.
            scrollViewer.ScrollToHorizontalOffset(onContent.X * zoom - onViewer.X);
            scrollViewer.ScrollToVerticalOffset(onContent.Y * zoom - onViewer.Y);
            // スクロールビューアの縦スクロールに渡さない
            e.Handled = true;
        }
    }
}
