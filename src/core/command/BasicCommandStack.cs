using CytoDetectViewer.common;
using System;
using System.Collections.Generic;


namespace CytoDetectViewer.core.command
{
    /// <summary>
    /// Linear undo history. Entries up to top have been executed, and entries after top can be
    /// redone. top is -1 when there is nothing to undo.
    /// </summary>
    public class BasicCommandStack : CommandStack
    { 
        /**
         * This is a list of the commands that are available for an undo or redo, according to the value of {@link #top top}.
         */
        protected List<Command> commandList;

        /**
         * This is the index in the list of the last command that was executed, undone, or redone.
         */
        protected int top;

        /**
         * When the command stack is marked as saved then this indicates that index.
         */
        protected int saveIndex = -1;

        /**
         * When a command is executed, undone or redone, this command identifies the singular most relevant command
         * for the purposes of providing information to a selection provider.
         */
        protected Command mostRecentCommand;

        /**
         * This is the event whose notification indicates that the command stack has changed.
         */
        public event EventHandler listeners;

        /**
         * This initializes an empty stack.
         */
        public BasicCommandStack()
        {
            commandList = new List<Command>();
            top = -1;
        }

        /**
         * This attempts to {@link Command#execute() execute} the command.
         * If the command can't execute or throws an exception during execution, there is no effect.
         */
        public void execute(Command command)
        {
            // A null command is ignored. A command that cannot execute is disposed, so the caller
            // must not reuse it.
            if (command != null)
            {
                if (command.canExecute())
                {
                    try
                    {
                        command.execute();

                        // Flush the commands after top.
                        //
                        for (int i = top + 1; i < commandList.Count; )
                        {
                            commandList[i].dispose();
                            commandList.RemoveAt(i);
                        }
            
                        // This may be null if undo is followed by an execute.
                        //
                        mostRecentCommand = command;
                        commandList.Add(command);
                        top++;

                        // If we are saving the state all the time,
                        // then we need to set the save value each
                        // time we add a command.
                        //
                        if (saveIndex >= top)
                        {
                            // The saved position was at or beyond the new top, so it can no longer
                            // be reached. -2 keeps isSaveNeeded true until the next save or flush.
                            // Example: saved at 3, undo twice to top 1, then execute; top becomes
                            // 2 and saveIndex 3 becomes -2.
                            saveIndex = -2;
                        }

                        notifyListeners();
                    }
                    catch (SystemException e)
                    {
                        // Only SystemException is caught here, and the command is not added. The
                        // redo entries stay, because they are discarded only after execute
                        // returns.
                        handleError(e);
                        mostRecentCommand = null;
                        command.dispose();
                        notifyListeners();
                    }
                }
                else
                {
                    command.dispose();
                }
            }
        }

        /**
         * This determines if the stack supports the {@link Command#undo() undo} function
         * for its current topmost command.
         */
        public bool canUndo()
        {
            return top != -1 && commandList[top].canUndo();
        }

        /**
         * This attempts to {@link Command#undo() undo} the current topmost
         * command.
         * If the command can't undo or throws an exception while being undone, the stack is flushed.
         */
        public void undo()
        {
            if (canUndo())
            {
                // top moves down before undo runs. If undo throws, flush drops every command and
                // resets the save marker.
                Command command = commandList[top--];
                try
                {
                    command.undo();
                    mostRecentCommand = command;
                }
                catch (SystemException e)
                {
                    handleError(e);
                    mostRecentCommand = null;
                    flush();
                }
                notifyListeners();
            }
        }

        /**
         * This determines if the stack supports the {@link Command#redo() redo} function
         * for its current undo history.
         */
        public bool canRedo()
        {
            return top < commandList.Count - 1;
        }

        /**
         * This attempts to redo the command after the topmost command.
         * If the command throws an exception while redoing, it and the commands after it are disposed.
         */
        public void redo()
        {
            if (canRedo())
            {
                // top moves up before redo runs. On failure top returns to its previous value, and
                // the failed command and all after it are disposed and removed.
                var command = commandList[++top];
                try
                {
                    command.redo();
                    mostRecentCommand = command;
                }
                catch (SystemException e)
                {
                    handleError(e);
                    mostRecentCommand = null;
                    var deleteIndex = top--;
                    while (deleteIndex < commandList.Count)
                    {
                        commandList[deleteIndex].dispose();
                        commandList.RemoveAt(deleteIndex);
                    }
                }
                notifyListeners();
            }
        }

        /**
         * This resets the stack, disposing all commands and removing them.
         */
        public void flush()
        {
            // Removing from the front keeps index 0 in use until the list is empty.
            for (int i = 0; i < commandList.Count; )
            {
                commandList[i].dispose();
                commandList.RemoveAt(i);

            }
            commandList.Clear();
            top = -1;
            saveIndex = -1;
            mostRecentCommand = null;
            notifyListeners();
        }

        /**
         * This returns the current topmost command in the stack.
         */
        public Command getUndoCommand()
        {
            return top == -1 || top == commandList.Count ? null : commandList[top];
        }

        /**
         * This returns the command that would be affected by a call to
         * {@link #redo redo}.
         */
        public Command getRedoCommand()
        {
            return top + 1 < commandList.Count ? commandList[top + 1] : null;
        }

        /**
         * When a command is {@link #execute executed}, undone, or redone, this function returns
         * the command that was most relevant for the action.
         * A GUI can use the return value from this function to figure out which object
         * should be selected to be in sync with the command stack.
         */
        public Command getMostRecentCommand()
        {
            return mostRecentCommand;
        }

        protected void notifyListeners()
        {
            if (listeners != null)
            {
                // Handlers run synchronously on the caller's thread after every change, including
                // failures and flush.
                listeners(this, new EventArgs());
            }
        }

        protected void handleError(Exception exception)
        {
            Logger.Instance.Error(exception.Message);
        }

        /**
         * This sets a marker corresponding to the current state of the command stack.
         * This marker can be obtained via a call to {@link #isSaveNeeded}.
         * Whenever the contents of the command stack correspond to what is saved,
         * isSaveNeeded should return false.
         */
        public void saveIsDone()
        {
            // Records top as the saved position.
            saveIndex = top;
        }

        /**
         * This returns whether the current state of the command stack corresponds
         * to what has been marked as the saved state via a call to
         * {@link #saveIsDone saveIsDone}.
         */
        public bool isSaveNeeded()
        {
            // -2 marks a saved position that was discarded. Otherwise a save is needed only if
            // some command between the saved position and top, in either direction, is not
            // NonDirtying. Example: saved at 1 and top 3, with commands 2 and 3 NonDirtying, gives
            // false.
            if (saveIndex < -1)
            {
                return true;
            }
            else if (top > saveIndex)
            {
                for (int i = top; i > saveIndex; i--)
                {
                    if (!(commandList[i] is AbstractCommand.NonDirtying))
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // Here the walk covers commands undone since the save, which are still held as
                // redo entries.
                for (int i = saveIndex; i > top; i--)
                {
                    if (!(commandList[i] is AbstractCommand.NonDirtying))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
