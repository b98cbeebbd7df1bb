namespace CytoDetectViewer.core.command
{
    /// <summary>
    /// An undo history of executed commands, with a marker for the saved state.
    /// </summary>
    public interface CommandStack
    {
        void execute(Command command);

        bool canUndo();

        void undo();

        bool canRedo();

        void redo();

        void flush();

        Command getUndoCommand();

        Command getRedoCommand();

        Command getMostRecentCommand();

        void saveIsDone();

        bool isSaveNeeded();
    }
}
