using System;
using System.Collections.Generic;

namespace CytoDetectViewer.core.command
{
    /// <summary>
    /// A command that changes nothing, so it can pass through a stack to carry a result. execute,
    /// undo and redo do nothing.
    /// </summary>
    public class IdentityCommand : AbstractCommand
	{
        /**
         * A command that does nothing, it returns an empty result.
         */
        public static readonly IdentityCommand INSTANCE = new IdentityCommand();

		/**
		 * This is the command result, if any.
		 */
		protected List<Object> result;

		/**
		 * This constructs a basic identity command.
		 */
		public IdentityCommand()
		{
			// Only this constructor presets the cached flags. canExecute is overridden to return
			// true anyway, so every instance can execute.
			isPrepared = true;
			isExecutable = true;
			// Shares the static empty list with every command that has no result.
			result = EMPTY_LIST;
		}

		/**
		 * This constructs a basic identity command with the specified result.
		 */
		public IdentityCommand(Object result)
		{
			// The object is wrapped in a one-element list, so a null argument gives a list holding
			// one null.
			this.result = new List<object>() { result };
		}

		/**
		 * This constructs a basic identity command with the specified result.
		 */
		public IdentityCommand(List<Object> result)
		{
			// The list is kept by reference, and getResult returns that same instance.
			this.result = result;
		}

		/**
		 * This constructs a basic identity command with no result and the specified label.
		 */
		public IdentityCommand(string label)
		{
			this.label = label;
			result = EMPTY_LIST;
		}

		/**
		 * This constructs a basic identity command with the specified result and label.
		 */
		public IdentityCommand(string label, Object result)
		{
			this.label = label;
			this.result = new List<object>() { result };
		}

		/**
		 * This constructs a basic identity command with the specified result and label.
		 */
		public IdentityCommand(string label, List<Object> result)
		{
			this.label = label;
			this.result = result;
		}

		/**
		 * This constructs a basic identity command with no result and the specified label and description.
		 */
		public IdentityCommand(string label, string description)
		{
			this.label = label;
			this.description = description;
			result = EMPTY_LIST;
		}

		/**
		 * This constructs a basic identity command with the specified result, label, and description.
		 */
		public IdentityCommand(string label, string description, Object result)
		{
			this.label = label;
			this.description = description;
			this.result = new List<object>() { result };
		}

		/**
		 * This constructs a basic identity command with the specified result, label, and description.
		 */
		public IdentityCommand(string label, string description, List<Object> result)
		{
			this.label = label;
			this.description = description;
			this.result = result;
		}

		/**
		 * This always returns true.
		 */
		public override bool canExecute()
		{
			// Does not consult prepare or the cached flags.
			return true;
		}

		/**
		 * This does nothing.
		 */
		public override void execute()
		{
		}

		/**
		 * This does nothing.
		 */
		public override void undo()
		{
		}

		/**
		 * This does nothing.
		 */
		public override void redo()
		{
		}

		/**
		 * This returns the current label that is set for this instance, or the default label.
		 */
		public override string getLabel()
		{
			if (label != null)
			{
				return label;
			}
			else
			{
				return "_UI_IdentityCommand_label";
			}
		}

		/**
		 * This returns the current description that is set for this instance, or the default description.
		 */
		public override string getDescription()
		{
			if (description != null)
			{
				return description;
			}
			else
			{
                return "_UI_IdentityCommand_description";
			}
		}

		/**
		 * This returns the command result.
		 */
		public override List<object> getResult<T>()
		{
			return result;
		}
	}
}
