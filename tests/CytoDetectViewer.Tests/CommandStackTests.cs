/*
 * Drives BasicCommandStack with counting commands that share a one-element array, so each
 * assertion on counter[0] shows which steps actually ran. The tests cover undo, redo and flush,
 * refusal of unexecutable commands, the saved-state marker, commands marked NonDirtying, and how a
 * failing execute, undo or redo changes the stack.
 */
using CytoDetectViewer.core.command;
using System;
using Xunit;

namespace CytoDetectViewer.Tests
{
    /// <summary>
    /// A command that adds one to a shared counter, and can be told to fail.
    /// </summary>
    public class CounterCommand : AbstractCommand
    {
        /// <summary>
        /// An array rather than an int, so the test and several commands share one mutable count.
        /// </summary>
        public readonly int[] Counter;
        /// <summary>
        /// Each fail flag makes the matching step throw before the counter changes, and Disposed
        /// records that dispose was called.
        /// </summary>
        public bool FailExecute, FailUndo, FailRedo, Disposed;

        public CounterCommand(int[] counter)
        {
            Counter = counter;
        }

        protected override bool prepare() => true;

        public override void execute()
        {
            if (FailExecute) throw new InvalidOperationException("execute");
            Counter[0]++;
        }

        public override void undo()
        {
            if (FailUndo) throw new InvalidOperationException("undo");
            Counter[0]--;
        }

        public override void redo()
        {
            if (FailRedo) throw new InvalidOperationException("redo");
            Counter[0]++;
        }

        public override void dispose() => Disposed = true;
    }

    /// <summary>
    /// Differs only by the marker interface, which makes the stack treat it as leaving the saved
    /// state unchanged.
    /// </summary>
    public class NonDirtyingCounterCommand : CounterCommand, AbstractCommand.NonDirtying
    {
        public NonDirtyingCounterCommand(int[] counter) : base(counter)
        {
        }
    }

    public class CommandStackTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test starts with a zero counter and an
        /// empty stack.
        /// </summary>
        private readonly int[] counter = new int[1];
        private readonly BasicCommandStack stack = new BasicCommandStack();

        [Fact]
        public void ExecuteUndoRedoAndFlush()
        {
            var first = new CounterCommand(counter);
            stack.execute(first);
            stack.execute(new CounterCommand(counter));
            Assert.Equal(2, counter[0]);

            stack.undo();
            Assert.Equal(1, counter[0]);
            Assert.True(stack.canRedo());
            stack.redo();
            Assert.Equal(2, counter[0]);

            stack.undo();
            var over = new CounterCommand(counter);
            // Executing after an undo drops the undone command from the redo side, and the new
            // command becomes the most recent.
            stack.execute(over);
            Assert.False(stack.canRedo());
            Assert.Same(over, stack.getMostRecentCommand());

            stack.flush();
            Assert.False(stack.canUndo());
            Assert.False(stack.canRedo());
            // Flush disposes the kept commands, which first.Disposed shows.
            Assert.True(first.Disposed);
        }

        [Fact]
        public void UnexecutableCommandIsNotKept()
        {
            // The stack keeps nothing for a command that cannot execute, so getMostRecentCommand
            // stays null.
            stack.execute(UnexecutableCommand.INSTANCE);
            Assert.False(stack.canUndo());
            Assert.Null(stack.getMostRecentCommand());
        }

        [Fact]
        public void SaveIsNeededOnlyAwayFromTheSavedState()
        {
            Assert.False(stack.isSaveNeeded());
            stack.execute(new CounterCommand(counter));
            Assert.True(stack.isSaveNeeded());
            stack.saveIsDone();
            Assert.False(stack.isSaveNeeded());

            // Save need follows the position relative to the saved point: one undo away is dirty,
            // and redoing back is clean.
            stack.undo();
            Assert.True(stack.isSaveNeeded());
            stack.redo();
            Assert.False(stack.isSaveNeeded());

            // After an undo and a new execute the saved command is gone, so undoing back to the
            // same depth still reports dirty.
            stack.undo();
            stack.execute(new CounterCommand(counter));
            stack.undo();
            Assert.True(stack.isSaveNeeded());
        }

        [Fact]
        public void NonDirtyingCommandsNeedNoSave()
        {
            stack.execute(new CounterCommand(counter));
            stack.saveIsDone();
            // The saved point is at depth 1; the non-dirtying add and its undo leave it clean, and
            // the second undo moves past the saved command, so it becomes dirty.
            stack.execute(new NonDirtyingCounterCommand(counter));
            Assert.False(stack.isSaveNeeded());
            stack.undo();
            stack.undo();
            Assert.True(stack.isSaveNeeded());
        }

        [Fact]
        public void FailingExecuteLeavesTheStackAsItWas()
        {
            stack.execute(new CounterCommand(counter));
            stack.execute(new CounterCommand(counter));
            stack.undo();
            var failing = new CounterCommand(counter) { FailExecute = true };

            // The failing command is disposed and not recorded, while the undone command stays
            // redoable and the counter stays at 1.
            stack.execute(failing);

            Assert.True(failing.Disposed);
            Assert.Null(stack.getMostRecentCommand());
            Assert.True(stack.canRedo());
            Assert.Equal(1, counter[0]);
        }

        [Fact]
        public void FailingUndoFlushesTheStack()
        {
            stack.execute(new CounterCommand(counter));
            stack.execute(new CounterCommand(counter) { FailUndo = true });
            stack.saveIsDone();

            // An undo that throws empties both sides, and isSaveNeeded is false afterwards.
            stack.undo();

            Assert.False(stack.canUndo());
            Assert.False(stack.canRedo());
            Assert.False(stack.isSaveNeeded());
        }

        [Fact]
        public void FailingRedoDropsItAndTheCommandsAfterIt()
        {
            stack.execute(new CounterCommand(counter));
            var failing = new CounterCommand(counter) { FailRedo = true };
            var last = new CounterCommand(counter);
            stack.execute(failing);
            stack.execute(last);
            stack.undo();
            stack.undo();

            // The redo of failing throws, so it and the command after it are disposed and dropped,
            // leaving only the first execution with counter 1.
            stack.redo();

            Assert.True(failing.Disposed);
            Assert.True(last.Disposed);
            Assert.False(stack.canRedo());
            Assert.True(stack.canUndo());
            Assert.Equal(1, counter[0]);
        }
    }
}
