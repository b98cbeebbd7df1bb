/*
 * Provides one shared command, INSTANCE, that reports it can neither execute nor undo. Calling
 * execute or redo throws NotSupportedException, and undo keeps the base method, which throws too.
 * CompoundCommand.unwrap returns INSTANCE for an empty compound.
 */
using System;


namespace CytoDetectViewer.core.command
{
    public class UnexecutableCommand : AbstractCommand
    {

        public static readonly UnexecutableCommand INSTANCE = new UnexecutableCommand();

        private UnexecutableCommand() : base("_UI_UnexecutableCommand_label", "_UI_UnexecutableCommand_description")
        {
        }

        public override bool canExecute()
        {
            return false;
        }

        public override void execute()
        {
            throw new NotSupportedException();
        }

        public override bool canUndo()
        {
            return false;
        }

        public override void redo()
        {
            throw new NotSupportedException();
        }
    }

}
