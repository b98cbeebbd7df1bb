/*
 * Holds the undoable pin edits for the viewer. Each is an AbstractCommand whose execute applies
 * the change, undo restores what it saved, redo re-runs execute, and getResult returns the pins to
 * select afterwards. The add and remove commands keep the container canvas, pin list, annotation
 * list and filtered collection in step. The rename, move and modify commands change annotation
 * fields in place and call Pin.Refresh. The plural classes are CompoundCommands with one
 * single-pin command per pin, all working on the same shared lists.
 */
using CytoDetectViewer.common;
using CytoDetectViewer.core.command;
using CytoDetectViewer.core.model;
using CytoDetectViewer.ui.control;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace CytoDetectViewer.ui.viewer
{
    /// <summary>
    /// Adds one pin and its annotation to the shared pin, annotation and filtered lists, and can
    /// undo the add.
    /// </summary>
    public class AddPinCommand : AbstractCommand
    {
        Pin pin;
        List<Pin> pinCollection;
        List<Annotation> annotationCollection;
        Collection<Annotation> filteredCollection;


        /// <summary>
        /// Holds the pins to select after the last step; it is empty until execute runs.
        /// </summary>
        List<object> resultantObjects = new List<object>();

        public AddPinCommand(Pin pin, List<Pin> pinCollection, List<Annotation> annotationCollection, Collection<Annotation> filteredCollection)
        {
            this.pin = pin;
            this.pinCollection = pinCollection;
            this.annotationCollection = annotationCollection;
            this.filteredCollection = filteredCollection;
        }

        /// <summary>
        /// Always executable; no check against the lists is made.
        /// </summary>
        protected override bool prepare()
        {

            return true;
        }

        /// <summary>
        /// The container and all three lists are updated together, and undo removes the pin from
        /// the same four.
        /// </summary>
        public override void execute()
        {
            pin.AddToContainer();
            pinCollection.Add(pin);
            annotationCollection.Add(pin.Annotation);
            // The annotation goes into the filtered collection whether or not the current filter
            // would pass it.
            filteredCollection.Add(pin.Annotation);

            // After execute, getResult returns only this pin. After undo it returns an empty list.
            resultantObjects.Clear();
            resultantObjects.Add(pin);
        }

        public override void undo()
        {
            pin.RemoveFromContainer();
            pinCollection.Remove(pin);
            // List.Remove returns false without throwing if the entry is already gone.
            annotationCollection.Remove(pin.Annotation);
            filteredCollection.Remove(pin.Annotation);

            resultantObjects.Clear();
        }

        public override void redo()
        {

            // Redo repeats execute, so the pin is shown and listed again.
            execute();
        }

        /// <summary>
        /// The type argument is not used, and the same list instance is returned each time, so
        /// callers see later changes to it.
        /// </summary>
        public override List<object> getResult<T>()
        {

            return resultantObjects;
        }
    }
    /// <summary>
    /// Builds one AddPinCommand per pin, all sharing the same lists.
    /// </summary>
    public class AddPinsCommand : CompoundCommand
    {
        public AddPinsCommand(List<Pin> pins, List<Pin> pinCollection, List<Annotation> annotationCollection, Collection<Annotation> filteredCollection)
        {
            foreach (Pin pin in pins)
            {
                // The sub-commands share the caller's lists and run in list order, each seeing the
                // additions of the ones before.
                this.commandList.Add(new AddPinCommand(pin, pinCollection, annotationCollection, filteredCollection));
            }
        }

    }
    /// <summary>
    /// 複数ピンの判定名（英語名）と編集者を変え、判定名の色で塗り直す。取り消すと元の判定名・色・編集者に戻す
    /// </summary>
    public class ChangeCytoNamesCommand : AbstractCommand
    {
        List<Pin> pins;
        string judgement;
        string editor;
        List<Annotation> olds;
        List<object> resultantObjects;

        public ChangeCytoNamesCommand(List<Pin> pins, string judgement, string editor)
        {
            // 呼び出し側の選択リストは後で変わるので複製を持つ
            this.pins = new List<Pin>(pins);
            this.judgement = judgement;
            this.editor = editor;
            // These clones hold the judgement, person and colour from before the change, so the
            // command must be built before the pins are touched; olds[i] matches pins[i].
            olds = this.pins.ConvertAll(pin => (Annotation)pin.Annotation.Clone());
            resultantObjects = new List<object>(this.pins);
        }

        protected override bool prepare()
        {
            return true;
        }

        public override void execute()
        {
            // The organ's list is read at execute time, so a redo after the organ changed can give
            // different colours.
            CellNameDataList list = Globals.GetOrganToCellNameList(Globals.OrganName);
            for (int i = 0; i < pins.Count; i++)
            {
                Annotation annotation = pins[i].Annotation;
                annotation.Judgement = judgement;
                annotation.LastPerson = editor;
                // Each pin's own saved colour is passed to the lookup alongside the new name.
                annotation.PinColor = CellNameDataListHelper.CellColorInEnglish(list, judgement, olds[i].PinColor);
                pins[i].Refresh();
            }
        }

        public override void undo()
        {
            for (int i = 0; i < pins.Count; i++)
            {
                Annotation annotation = pins[i].Annotation;
                annotation.Judgement = olds[i].Judgement;
                annotation.LastPerson = olds[i].LastPerson;
                annotation.PinColor = olds[i].PinColor;
                pins[i].Refresh();
            }
        }

        public override void redo()
        {
            execute();
        }

        public override List<object> getResult<T>()
        {
            return resultantObjects;
        }
    }

    /// <summary>
    /// ピンの位置（座標）と編集者を変える。ピンはドラッグで既に動いているが、取り消し・やり直しでは表示位置も動かす
    /// </summary>
    public class MovePinCommand : AbstractCommand
    {
        Pin pin;
        Point newPosition;
        Point oldPosition;
        string newPerson;
        string oldPerson;
        /// <summary>
        /// Annotation coordinates are ints while positions are doubles, so they are saved apart
        /// from oldPosition.
        /// </summary>
        int oldX;
        int oldY;
        List<object> resultantObjects;

        public MovePinCommand(Pin pin, Point newPosition, Point oldPosition, string newPerson, string oldPerson)
        {
            this.pin = pin;
            this.newPosition = newPosition;
            this.oldPosition = oldPosition;
            this.newPerson = newPerson;
            this.oldPerson = oldPerson;
            // 座標はまだ移動前のままなので、そのまま戻せるように覚える
            oldX = pin.Annotation.X;
            oldY = pin.Annotation.Y;
            resultantObjects = new List<object>() { pin };
        }

        protected override bool prepare()
        {
            return true;
        }

        public override void execute()
        {
            pin.Position = newPosition;
            // Casting truncates toward zero: 12.9 becomes 12 and −0.5 becomes 0.
            pin.Annotation.X = (int)newPosition.X;
            pin.Annotation.Y = (int)newPosition.Y;
            pin.Annotation.LastPerson = newPerson;
        }

        public override void undo()
        {
            // Undo sets the display to oldPosition but the annotation to the ints captured at
            // construction, and the two need not agree.
            pin.Position = oldPosition;
            pin.Annotation.X = oldX;
            pin.Annotation.Y = oldY;
            pin.Annotation.LastPerson = oldPerson;
        }

        public override void redo()
        {
            execute();
        }

        public override List<object> getResult<T>()
        {
            return resultantObjects;
        }
    }

    /// <summary>
    /// 編集したアノテーションの判定名・色・編集者をピンに反映する。確率はダイアログで読み取り専用なのでピンごとの値のまま
    /// </summary>
    public class ModifyPinCommand : AbstractCommand
    {
        Pin pin;
        Annotation edited;
        Annotation old;
        List<object> resultantObjects;

        public ModifyPinCommand(Pin pin, Annotation edited)
        {
            this.pin = pin;
            // Cloning edited keeps later changes to the dialog's annotation out of this command,
            // and old is cloned before any change so undo has the earlier values.
            this.edited = (Annotation)edited.Clone();
            old = (Annotation)pin.Annotation.Clone();
            resultantObjects = new List<object>() { pin };
        }

        protected override bool prepare()
        {
            return true;
        }

        public override void execute()
        {
            Apply(edited);
        }

        public override void undo()
        {
            Apply(old);
        }

        public override void redo()
        {
            execute();
        }

        public override List<object> getResult<T>()
        {
            return resultantObjects;
        }

        /// <summary>
        /// Only Judgement, PinColor and LastPerson are copied; coordinates and the other fields
        /// stay as they are on the pin.
        /// </summary>
        private void Apply(Annotation source)
        {
            pin.Annotation.Judgement = source.Judgement;
            pin.Annotation.PinColor = source.PinColor;
            pin.Annotation.LastPerson = source.LastPerson;
            pin.Refresh();
        }
    }

    /// <summary>
    /// 一つの編集内容を複数ピンに反映する。ピンごとに ModifyPinCommand を作る
    /// </summary>
    public class ModifyPinsCommand : CompoundCommand
    {
        public ModifyPinsCommand(List<Pin> pins, Annotation edited)
        {
            foreach (Pin pin in pins)
            {
                // Every sub-command gets the same edited annotation and clones it, so all pins end
                // with the same judgement, colour and person.
                this.commandList.Add(new ModifyPinCommand(pin, edited));
            }
        }
    }

    /// <summary>
    /// ピンとアノテーションをキャンバスと各リストから除く。取り消すと元のリスト位置に戻す
    /// </summary>
    public class RemovePinCommand : AbstractCommand
    {
        Pin pin;
        List<Pin> pinCollection;
        List<Annotation> annotationCollection;
        Collection<Annotation> filteredCollection;
        int pinIndex;
        int annotationIndex;
        int filteredIndex;

        List<object> resultantObjects = new List<object>();

        public RemovePinCommand(Pin pin, List<Pin> pinCollection, List<Annotation> annotationCollection, Collection<Annotation> filteredCollection)
        {
            this.pin = pin;
            this.pinCollection = pinCollection;
            this.annotationCollection = annotationCollection;
            this.filteredCollection = filteredCollection;
        }

        protected override bool prepare()
        {
            return true;
        }

        public override void execute()
        {
            pin.RemoveFromContainer();
            // Indices are taken before removal so undo can reinsert at the same place, and −1
            // records that the item was absent from that list; redo recomputes them.
            pinIndex = pinCollection.IndexOf(pin);
            annotationIndex = annotationCollection.IndexOf(pin.Annotation);
            filteredIndex = filteredCollection.IndexOf(pin.Annotation);
            pinCollection.Remove(pin);
            annotationCollection.Remove(pin.Annotation);
            filteredCollection.Remove(pin.Annotation);

            // 削除後は選択するピンが無い。取り消し後はこのピンを返す
            resultantObjects.Clear();
        }

        public override void undo()
        {
            // 無かったリストには戻さない
            if (pinIndex >= 0) pinCollection.Insert(pinIndex, pin);
            if (annotationIndex >= 0) annotationCollection.Insert(annotationIndex, pin.Annotation);
            // The filtered index is capped at Count because that collection may have shrunk in the
            // meantime: index 5 with 3 items inserts at 3.
            if (filteredIndex >= 0) filteredCollection.Insert(Math.Min(filteredIndex, filteredCollection.Count), pin.Annotation);
            pin.AddToContainer();

            resultantObjects.Clear();
            resultantObjects.Add(pin);
        }

        public override void redo()
        {
            execute();
        }

        public override List<object> getResult<T>()
        {
            return resultantObjects;
        }
    }

    /// <summary>
    /// 複数ピンの削除。ピンごとに RemovePinCommand を作り、取り消しは逆順に戻す
    /// </summary>
    public class RemovePinsCommand : CompoundCommand
    {
        public RemovePinsCommand(List<Pin> pins, List<Pin> pinCollection, List<Annotation> annotationCollection, Collection<Annotation> filteredCollection)
        {
            foreach (Pin pin in pins)
            {
                // Each saved index is taken after the earlier pins were removed, so a correct
                // restore needs undo in reverse order. Removing a then b from [a,b,c] records 0
                // for both; reinserting b then a at 0 gives [a,b,c] again, while forward order
                // would give [b,a,c].
                this.commandList.Add(new RemovePinCommand(pin, pinCollection, annotationCollection, filteredCollection));
            }
        }
    }
}
