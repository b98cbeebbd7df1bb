/*
 * Keeps one checkbox item per distinct judgement. Filters passes an annotation or pin when its
 * judgement's item is checked, or when no item exists for that judgement. CreateCheckedListItems
 * rebuilds the list, and PinFilterDialog toggles the items that Filters reads.
 */
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.control;
using System.Collections.Generic;

namespace CytoDetectViewer.ui.dialog
{
    /// <summary>
    /// 判定名ごとのピン表示フィルタ。チェックされた判定名のピンだけを通す
    /// </summary>
    public class PinFilter
    {
        /// <summary>
        /// 判定名（英語名）ごとのチェック項目
        /// </summary>
        public List<CheckedListItem<string>> Items { get; private set; } = new List<CheckedListItem<string>>();

        /// <summary>
        /// アノテーションの判定名ごとに一つ、チェック済みの項目を作る（出現順）
        /// </summary>
        public void CreateCheckedListItems(List<Annotation> annotations)
        {
            // A new list replaces the old one rather than clearing it, so anything still holding
            // the previous Items keeps that list unchanged.
            Items = new List<CheckedListItem<string>>();
            foreach (Annotation annotation in annotations)
            {
                // The linear search keeps first-seen order: judgements A, B, A give the items A,
                // B.
                if (!Items.Exists(x => x.Item == annotation.Judgement))
                {
                    Items.Add(new CheckedListItem<string>(annotation.Judgement, true));
                }
            }
        }

        /// <summary>
        /// 判定名の項目がチェックされているか、項目が無い（フィルタ作成後の判定名）なら true
        /// </summary>
        public bool Filters(Annotation annotation)
        {
            CheckedListItem<string> item = Items.Find(x => x.Item == annotation.Judgement);
            return (item == null) || item.IsChecked;
        }

        public bool Filters(Pin pin)
        {
            // Delegates to the pin's annotation, so the pin's Annotation must be set.
            return Filters(pin.Annotation);
        }
    }
}
