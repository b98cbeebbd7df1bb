using System;
using System.Collections.Generic;

namespace CytoDetectViewer.core.command
{
    /// <summary>
    /// Base for undoable edits. prepare runs lazily once and its result is cached. Labels and
    /// descriptions fall back to fixed keys, and undo is unsupported unless overridden.
    /// </summary>
    public abstract class AbstractCommand : Command
    {

    /**
     * A simple shared empty list directly mutable by clients.
     */
        protected static List<object> EMPTY_LIST = new List<object>();

        /**
         * This Boolean observes if <code>prepare</code> was invoked so that it isn't
         * called again.
         */
        protected bool isPrepared = false;

        /**
         * This Boolean caches the result of <code>canExecute</code>, once it has
         * been initialized by the first call to <code>canExecute</code>.
         */
        protected bool isExecutable = false;

        /**
         * This holds the optional description.
         */
        protected string description;

        /**
         * This holds the optional label.
         */
        protected string label;

        /**
         * A marker for commands that do not change the saved state.
         */
        public interface NonDirtying
        {
        }

        /**
         * This simply executes the command.
         */
        public abstract void execute();

        /**
         * This returns a {@link ChainedCompoundCommand}.
         */
        public virtual Command chain(Command command)
        {
            // The returned compound's own chain appends to itself, so a.chain(b).chain(c) gives
            // one compound of three commands rather than nested compounds.
            var result = new ChainedCompoundCommand();
            result.append(this);
            result.append(command);
            return result;
        }

       /**
        * A minimal implementation of compoind command that returns itself for chaining.
        */
        private class ChainedCompoundCommand : CompoundCommand
        {
            public override Command chain(Command c)
            {
                append(c);
                return this;
            }
        }

        /**
         * This redoes the command.
         */
        public abstract void redo();

        /**
         * This constructs a command with no label and no description.
         */
        protected AbstractCommand()
        {
        }

        /**
         * This constructs a command with the specified <code>label</code> and no description.
         */
        protected AbstractCommand(string label)
        {
            this.label = label;
        }

        /**
         * This constructs a command with the specified <code>label</code> and <code>description</code>.
         */
        protected AbstractCommand(string label, string description)
        {
            this.label = label;
            this.description = description;
        }

        /**
         * This takes any steps that must be done before {@link #execute execute} and {@link #redo redo} are called
         * and consequently can be cached.
         * This is called just once by the first invocation of {@link #canExecute canExecute} to initialize the cached value it returns.
         * The default implementation simply returns false.
         */
        protected virtual bool prepare()
        {
            // With this default, a subclass that overrides neither prepare nor canExecute is never
            // executable. BasicCommandStack then disposes it without running it.
            return false;
        }

        /**
         * This checks if the command is executable, prepare is only called the first time and the value is cached.
         */
        public virtual bool canExecute()
        {
            // The first result is kept for the command's lifetime. Later changes in state do not
            // make canExecute run prepare again.
            if (!isPrepared)
            {
                isExecutable = prepare();
                isPrepared = true;
            }

            return isExecutable;
        }

        /**
         * This returns a shared empty list.
         * In clients should never attempt to modify it.
         */
        public virtual List<object> getResult<T>()
        {
            // Every command without its own result hands out this same static list.
            return EMPTY_LIST;
        }

        /**
         * This returns true if a call to {@link #undo undo} can reverse a call to {@link #execute execute}.
         * The default implementation always returns true.
         */
        public virtual bool canUndo()
        {
            // This default is true while undo throws. A subclass that keeps both defaults makes
            // BasicCommandStack.undo catch NotSupportedException and flush the whole history.
            return true;
        }

        /**
         * This undoes the effect of a call to {@link #execute execute}.
         * @exception NotSupportedException always.
         */
        public  virtual void undo()
        {
            // NotSupportedException is a SystemException, so the stacks and compounds here catch
            // it.
            throw new NotSupportedException();
        }

        /**
         * This returns a shared empty list.
         * In clients should never attempt to modify it.
         */
        public virtual List<object> getAffectedObjects<T>()
        {
            return EMPTY_LIST;
        }

        /**
         * This returns the current label that is set for this instance, or the default label.
         */
        public virtual string getLabel()
        {
            if (label != null)
            {
                return label;
            }
            else
            {
                return @"_UI_AbstractCommand_label";
            }
        }

        /**
         * This sets the label to be returned.
         */
        public virtual void setLabel(string label)
        {
            this.label = label;
        }

        /**
         * This returns the current description that is set for this instance, or the default description.
         */
        public virtual string getDescription()
        {
            if (description != null)
            {
                return description;
            }
            else
            {
                return "_UI_AbstractCommand_description";
            }
        }

        /**
         * This sets the description to be returned.
         */
        public virtual void setDescription(string description)
        {
            this.description = description;
        }

        /**
         * This does nothing; it should be overridden to clean up resources within a command.
         * Once a command has been disposed, it cannot be used again.
         */
        public virtual void dispose()
        {
        }
    }
}
