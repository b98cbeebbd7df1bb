/*
 * Draws one pin as a zero-size canvas whose origin is the pin centre, holding a ring marker and a
 * judgement label that extend past it. The pin's Canvas.Left/Top are set from Position on the
 * shared container canvas. Annotation sets the colour and text through Refresh, while Select,
 * Show, ShowLabel and SetSize change only appearance. AddToContainer and RemoveFromContainer
 * attach and detach the pin, and the pin commands call them for add, remove, undo and redo.
 */
using CytoDetectViewer.core.model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CytoDetectViewer.ui.control
{
    /// <summary>
    /// 画像キャンバス上のピン。Position を中心とする円のマーカーと判定名のラベルを表示する。
    /// Canvas を継承しない（ビューアは sender is Canvas でキャンバス自身を判定するため）
    /// </summary>
    public class Pin : Decorator
    {
        /// <summary>
        /// Marker radius in unscaled pixels, so the ellipse is 2 × 10 = 20 wide and tall.
        /// </summary>
        private const double RADIUS = 10.0;

        /// <summary>
        /// Canvas the pin joins and leaves; the pin is not on it until AddToContainer runs.
        /// </summary>
        private readonly Canvas container;
        private readonly Ellipse marker;
        private readonly TextBlock label;
        private Annotation annotation;
        private Point position;

        public Pin(Canvas container)
        {
            this.container = container;
            // 原点がピンの中心になる大きさ 0 のキャンバスに、マーカーとラベルをはみ出して置く
            var body = new Canvas();
            marker = new Ellipse()
            {
                Width = RADIUS * 2.0,
                Height = RADIUS * 2.0,
                StrokeThickness = 2.0,
                Fill = Brushes.Transparent,
            };
            // Offsetting the 20×20 ellipse by −10 on both axes puts its centre at (0,0), which
            // becomes Position once the pin is placed.
            Canvas.SetLeft(marker, -RADIUS);
            Canvas.SetTop(marker, -RADIUS);
            label = new TextBlock() { FontSize = 14.0 };
            // The label starts 2 px right of the ring (x = 12) with its top at −24, so it sits
            // above and to the right of the marker.
            Canvas.SetLeft(label, RADIUS + 2.0);
            Canvas.SetTop(label, -RADIUS * 2.0 - 4.0);
            body.Children.Add(marker);
            body.Children.Add(label);
            Child = body;
        }

        public Annotation Annotation
        {
            get { return annotation; }
            // Refresh reads the new annotation at once, so assigning null throws a
            // NullReferenceException here; set a real annotation before the pin is used.
            set
            {
                annotation = value;
                Refresh();
            }
        }

        /// <summary>
        /// ピンの中心（キャンバス座標）
        /// </summary>
        public Point Position
        {
            get { return position; }
            set
            {
                position = value;
                // Only the attached properties move the pin, and because the body's origin is the
                // centre, Left/Top are the centre rather than a corner.
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public void AddToContainer()
        {
            container.Children.Add(this);
        }

        public void RemoveFromContainer()
        {
            container.Children.Remove(this);
        }

        /// <summary>
        /// 選択中は輪郭を太く、ラベルを太字にする
        /// </summary>
        public void Select(bool selected)
        {
            marker.StrokeThickness = selected ? 5.0 : 2.0;
            label.FontWeight = selected ? FontWeights.Bold : FontWeights.Normal;
        }

        public void Show(bool show)
        {
            // Hides marker and label together, while ShowLabel affects only the text.
            Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        public void ShowLabel(bool show)
        {
            label.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 中心を基準に拡大縮小する（1/倍率を渡すと画面上の大きさが一定になる）
        /// </summary>
        public void SetSize(double scale)
        {
            // For example, at zoom 2 passing 0.5 draws the 20 px ring as 10 content units, which
            // is again 20 px on screen.
            RenderTransform = new ScaleTransform(scale, scale);
        }

        /// <summary>
        /// マーカーの色とラベルをアノテーションから再設定する
        /// </summary>
        public void Refresh()
        {
            // One brush is shared by ring and label so both match PinColor; after changing the
            // annotation's fields in place, call Refresh again, as the pin commands do.
            var brush = new SolidColorBrush(annotation.PinColor);
            marker.Stroke = brush;
            label.Foreground = brush;
            label.Text = annotation.DisplayJudgement;
        }
    }
}
