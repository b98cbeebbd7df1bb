using System.Collections.Generic;

namespace CytoDetectViewer.core.command
{
    /// <summary>
    /// An undoable edit. canExecute is asked before execute; undo reverses execute and redo
    /// repeats it. getResult gives the objects the edit leaves to select.
    /// </summary>
    public interface Command
    {
        bool canExecute();

        void execute();

        bool canUndo();

        void undo();

        void redo();

        List<object> getResult<T>();

        List<object> getAffectedObjects<T>();

        string getLabel();

        string getDescription();

        void dispose();

        Command chain(Command command);
    }
}
