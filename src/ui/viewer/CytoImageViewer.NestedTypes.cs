/*
 * Nested types of the viewer window: an input parameter record with a header and one entry per
 * image, a list that tracks which pins are selected, and the edit mode values. The pin list keeps
 * its membership and each pin's own selected flag in step through SetState, and puts newly
 * selected pins at index 0.
 */
using System.Collections.Generic;
using System.Windows;
using CytoDetectViewer.ui.control;

namespace CytoDetectViewer.ui.viewer
{
    public partial class CytoImageViewer : Window
    {
        public class CInputParameter
        {
            public CHeader Header { get; set; }
            public List<CEntry> Entries { get; set; }
            /// <summary>
            /// Header and Entries start non-null, so a fresh instance can be filled in without null
            /// checks.
            /// </summary>
            public CInputParameter()
            {
                Header = new CHeader();
                Entries = new List<CEntry>();
            }


            public class CHeader
            {
                public string BaseFolder { get; set; }  // ベースディレクトリ
                public int SelectedIndex { get; set; }  // 開いていた画像番号
                public bool EditAgree_f { get; set; }   // 編集済みフラグ

            }
            public class CEntry
            {
                public string ImagePath { get; set; }  // 画像パス
                public string AnnotationPath { get; set; }  // 注釈パス
                //臓器
                public string OrganName { get; set; }
                public string directoryPath { get; set; }
            }
        }


        private class PinSelection : List<Pin>
        {
            public void Select(Pin pin)
            {
                // Clears the previous selection first, so afterwards only this pin is selected.
                Deselect(this);
                Insert(0, pin);
                SetState(pin, true);
                BringToFront(pin);
            }

            public void Select(List<Pin> pins)
            {
                Deselect(this);
                AddRange(pins);
                SetState(pins, true);
                BringToFront(pins);
            }

            public void SelectExtended(Pin pin)
            {
                // Toggles the pin: an unselected pin is added at the front, a selected one is
                // removed; neither case calls BringToFront.
                if (!Exists(x => x == pin))
                {
                    Insert(0, pin);
                    SetState(pin, true);
                }
                else
                {
                    Deselect(pin);
                }
            }


            public void SelectFocus(Pin pin)
            {
                // Taking the pin out first makes SelectExtended add it back rather than toggle it
                // off, so the pin stays selected and moves to index 0.
                if (Exists(x => x == pin))
                {
                    Remove(pin);
                }
                SelectExtended(pin);
            }

            public void Deselect(Pin pin)
            {
                if (Exists(x => x == pin))
                {
                    Remove(pin);
                    SetState(pin, false);
                }
            }

            public void Deselect(List<Pin> pins)
            {
                SetState(pins, false);
                RemoveAll(x => pins.Exists(y => x == y));
            }

            public void DeselectAll()
            {
                SetState(this, false);
                Clear();
            }

            private void BringToFront(Pin pin)
            {
                // Removes the pin from its container and adds it again, which changes its position
                // there.
                pin.RemoveFromContainer();
                pin.AddToContainer();
            }

            private void BringToFront(List<Pin> pins)
            {
                foreach (Pin pin in pins)
                {
                    BringToFront(pin);
                }
            }

            private void SetState(Pin pin, bool selected)
            {
                pin.Select(selected);
            }

            private void SetState(List<Pin> pins, bool selected)
            {
                foreach (Pin pin in pins)
                {
                    SetState(pin, selected);
                }
            }
        }

        private enum EditMode
        {
            None,
            /// <summary>
            /// View is another name for None; both have the value 0.
            /// </summary>
            View = None,
            Edit,
            New,
            Delete
        }
    }
}
