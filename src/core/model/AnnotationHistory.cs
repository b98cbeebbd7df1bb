/*
 * An ordered list of saved snapshots, each holding a full list of annotations. Appending an entry
 * records a save, and Latest reads the last one. Both lists start empty.
 */
using System.Collections.Generic;

namespace CytoDetectViewer.core.model
{
    /// <summary>
    /// 保存ごとのアノテーションの履歴。最後のエントリーが最新
    /// </summary>
    public class AnnotationHistory
    {
        public class Entry
        {
            public List<Annotation> Annotations { get; set; } = new List<Annotation>();
        }

        public List<Entry> Entries { get; set; } = new List<Entry>();

        /// <summary>
        /// 最新のエントリー（履歴が空なら null）
        /// </summary>
        public Entry Latest
        {
            // Null for an empty history.
            get { return (Entries.Count > 0) ? Entries[Entries.Count - 1] : null; }
        }
    }
}
