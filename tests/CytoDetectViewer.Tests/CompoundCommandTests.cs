/*
 * Checks that CompoundCommand acts all or nothing, using CounterCommand from the stack tests. When
 * a sub-command throws during execute, undo or redo, the compound reverses the sub-commands
 * already handled. The exception then reaches the caller, unless a stack absorbs it. The tests
 * also cover unwrap, appendAndExecute, the refusal to append after preparation, and chain.
 */
using CytoDetectViewer.core.command;
using System;
using System.Collections.Generic;
using Xunit;

namespace CytoDetectViewer.Tests
{
    public class CompoundCommandTests
    {
        private readonly int[] counter = new int[1];

        /// <summary>
        /// Wraps the given counters in a compound through the list constructor.
        /// </summary>
        private CompoundCommand Compound(params CounterCommand[] commands)
        {
            return new CompoundCommand(new List<Command>(commands));
        }

        [Fact]
        public void ExecuteRollsBackWhenASubCommandThrows()
        {
            var stack = new BasicCommandStack();
            // Two increments are followed by a throw, so the compound undoes both, the counter
            // returns to 0 and the stack records nothing.
            stack.execute(Compound(new CounterCommand(counter), new CounterCommand(counter), new CounterCommand(counter) { FailExecute = true }));

            Assert.Equal(0, counter[0]);
            Assert.False(stack.canUndo());
        }

        [Fact]
        public void UndoRedoesTheUndoneWhenASubCommandThrows()
        {
            var compound = Compound(new CounterCommand(counter) { FailUndo = true }, new CounterCommand(counter), new CounterCommand(counter));
            compound.execute();

            // After the throwing undo the counter is back at 3, so any sub-command undone before
            // the throw has been redone, and the exception is rethrown.
            Assert.Throws<InvalidOperationException>(() => compound.undo());
            Assert.Equal(3, counter[0]);
        }

        [Fact]
        public void RedoUndoesTheRedoneWhenASubCommandThrows()
        {
            var compound = Compound(new CounterCommand(counter), new CounterCommand(counter), new CounterCommand(counter) { FailRedo = true });
            compound.execute();
            compound.undo();

            Assert.Throws<InvalidOperationException>(() => compound.redo());
            // Two redos succeed and the third throws; the two are undone again, leaving 0.
            Assert.Equal(0, counter[0]);
        }

        [Fact]
        public void UnwrapGivesTheSimplestCommand()
        {
            // An empty compound unwraps to the shared unexecutable instance; a single sub-command
            // unwraps to itself without being disposed; two or more keep the compound.
            Assert.Same(UnexecutableCommand.INSTANCE, new CompoundCommand().unwrap());

            var only = new CounterCommand(counter);
            Assert.Same(only, Compound(only).unwrap());
            Assert.False(only.Disposed);

            var two = Compound(new CounterCommand(counter), new CounterCommand(counter));
            Assert.Same(two, two.unwrap());
        }

        [Fact]
        public void AppendAndExecuteRunsAndKeepsOnlyExecutableCommands()
        {
            var compound = new CompoundCommand();
            Assert.True(compound.appendAndExecute(new CounterCommand(counter)));
            Assert.Equal(1, counter[0]);

            // Unexecutable and throwing commands return false and are not added, so only the first
            // command stays in the list.
            Assert.False(compound.appendAndExecute(UnexecutableCommand.INSTANCE));
            Assert.False(compound.appendAndExecute(new CounterCommand(counter) { FailExecute = true }));
            Assert.Single(compound.getCommandList());
        }

        [Fact]
        public void AppendAfterPrepareIsRefused()
        {
            var compound = Compound(new CounterCommand(counter));
            // canExecute prepares the compound, and after that append throws.
            Assert.True(compound.canExecute());
            Assert.Throws<InvalidOperationException>(() => compound.append(new CounterCommand(counter)));
        }

        [Fact]
        public void ChainGivesOneCompound()
        {
            // Chaining onto a chain's result adds to the same compound instead of nesting, which
            // gives three sub-commands.
            var chained = new CounterCommand(counter).chain(new CounterCommand(counter)).chain(new CounterCommand(counter));

            var compound = Assert.IsAssignableFrom<CompoundCommand>(chained);
            Assert.Equal(3, compound.getCommandList().Count);
        }
    }
}
