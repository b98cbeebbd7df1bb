using CytoDetectViewer.common;
using System;
using System.Collections.Generic;

namespace CytoDetectViewer.core.command
{

    /// <summary>
    /// Runs a list of sub-commands as one unit, forward on execute and redo and in reverse on undo.
    /// A best-effort rollback runs when one sub-command throws. MERGE_COMMAND_ALL is int.MinValue
    /// and LAST_COMMAND_ALL is int.MaxValue.
    /// </summary>
    public class CompoundCommand : AbstractCommand
	{
		/**
		 * This is a result option that merges all the results of all sub-commands into a single result.
		 */
		public const int MERGE_COMMAND_ALL = int.MinValue;

		/**
		 * This is a result option that will always use the result of the last command in the compound.
		 */
		public const int LAST_COMMAND_ALL = int.MaxValue;

		/**
		 * This is a list of the commands that have been appended.
		 */
		protected List<Command> commandList;

		/**
		 * This controls which command result will be used, by default {@link #MERGE_COMMAND_ALL} is used.
		 */
		protected int resultIndex = MERGE_COMMAND_ALL;

		/**
		 * This constructs an empty compound command with no label or description.
		 */
		 public CompoundCommand()
		{
			commandList = new List<Command>();
		}

		/**
		 * This constructs an empty compound command with the specified <code>label</code> and no description.
		 */
		public CompoundCommand(string label) : base(label)
		{
			commandList = new List<Command>();
		}

		/**
		 * This constructs an empty compound command with the specified <code>label</code> and <code>description</code>.
		 */
		public CompoundCommand(string label, string description) : base(label, description)
		{
			commandList = new List<Command>();
		}

		/**
		 * This constructs a compound command with the specified sub-commands and no label or description.
		 */
		public CompoundCommand(List<Command> commandList)
		{
			// The given list is kept by reference, so later changes by the caller show in this
			// compound. A null list fails on first use.
			this.commandList = commandList;
		}

		/**
		 * This constructs a compound command with the specified sub-commands, <code>label</code> and no description.
		 */
		public CompoundCommand(string label, List<Command> commandList) : base(label)
		{
			this.commandList = commandList;
		}

		/**
		 * This constructs a compound command with the specified sub-commands, <code>label</code> and <code>description</code>.
		 */
		public CompoundCommand(string label, string description, List<Command> commandList) : base(label, description)
		{
			this.commandList = commandList;
		}

		/**
		 * This is a special constructor with no label or description and a specific <code>resultIndex</code>.
		 */
		public CompoundCommand(int resultIndex)
		{
			this.resultIndex = resultIndex;
			commandList = new List<Command>();
		}

		/**
  		 * This is a special constructor with the specified <code>label</code>, no description and a specific <code>resultIndex</code>.
 		 */
		public CompoundCommand(int resultIndex, string label) : base(label)
		{
			this.resultIndex = resultIndex;
			commandList = new List<Command>();
		}

		/**
		 * This is a special constructor with a specific <code>resultIndex</code>.
		 */
		public CompoundCommand(int resultIndex, string label, string description) : base(label, description)
		{
			this.resultIndex = resultIndex;
			commandList = new List<Command>();
		}

		/**
		 * This is a special constructor with a specific <code>resultIndex</code>.
		 */
		public CompoundCommand(int resultIndex, List<Command> commandList)
		{
			this.resultIndex = resultIndex;
			this.commandList = commandList;
		}

		/**
		 * This is a special constructor with a specific <code>resultIndex</code>.
		 */
		public CompoundCommand(int resultIndex, string label, List<Command> commandList) : base(label)
		{
			this.resultIndex = resultIndex;
			this.commandList = commandList;
		}

		/**
		 * This is a special constructor with a specific <code>resultIndex</code>.
		 */
		public CompoundCommand(int resultIndex, string label, string description, List<Command> commandList) : base(label, description)
		{
			this.resultIndex = resultIndex;
			this.commandList = commandList;
		}

		/**
		 * This returns true if there are no sub-commands.
		 */
		public bool isEmpty()
		{
			return commandList.Count == 0;
		}

		/**
		 * This returns the list of sub-commands.
		 */
		public List<Command> getCommandList()
		{
			return commandList;
		}

		/**
		 * This returns the current result index that determines which sub-commands results as its results.
		 */
		public int getResultIndex()
		{
			return resultIndex;
		}

		/**
		 * Every sub-command must be executable.
		 */
		protected override bool prepare()
        {
            // An empty compound is never executable. Each sub-command's canExecute runs its own
            // prepare once and caches the result.
            if (commandList.Count == 0)
			{
				return false;
			}
			else
			{
                foreach (var command in commandList)
                {
                    if (!command.canExecute())
                    {
                        return false;
                    }
                }
                return true;
			}
		}

		/**
		 * Execute in forward order, if one throws an exception, the ones that have been executed are undone and the exception is rethrown.
		 */
		public override void execute()
		{
			// Only SystemException triggers the rollback. Other exceptions propagate with the
			// earlier sub-commands left applied.
			for (int i = 0; i < commandList.Count; i++)
			{
				try
				{
					commandList[i].execute();
				}
				catch (SystemException e)
				{
					try
					{
						// Rollback undoes from i - 1 back to 0. It stops at the first sub-command
						// that cannot undo, leaving that one and those before it applied. An
						// exception during rollback is logged and the original one rethrown.
						for (int j = i - 1; j >= 0; j--)
						{
							var command = commandList[j];
							if (!command.canUndo())
							{
								break;
							}
							command.undo();
						}
					}
					catch (SystemException x)
					{
                        Logger.Instance.Error(x.Message);
                    }
					throw e;
				}
			}
		}

		/**
		 * All the sub-commands must be able to undo.
		 */
		public override bool canUndo()
		{
            // An empty compound reports true.
            foreach ( var command in commandList)
			{
				if (!command.canUndo())
				{
                    return false;
				}
			}
            return true;
		}

		/**
		 * Undo in reverse order, if one throws an exception, the ones that have been undone are redone and the exception is rethrown.
		 */
		public override void undo()
		{
			for (int i = commandList.Count - 1; i >= 0; i--)
			{
				try
				{
					commandList[i].undo();
				}
				catch (SystemException e)
				{
					// The sub-commands after i are already undone, so they are redone in forward
					// order. Example: with 4 sub-commands and undo failing at index 1, indices 2
					// and 3 are redone.
					++i;
					try
					{
						while (i < commandList.Count)
                        {
							commandList[i++].redo();
                        }
					}
					catch (SystemException x)
					{
                        Logger.Instance.Error(x.Message);
                    }
					throw e;
				}
			}
		}

		/**
		 * Redo in forward order, if one throws an exception, the ones that have been redone are undone and the exception is rethrown.
		 */
		public override void redo()
		{
			for (int i = 0; i < commandList.Count; i++)
			{
				try
				{
					commandList[i].redo();
				}
				catch (SystemException e)
				{
					// The sub-commands before i are already redone, so they are undone in reverse.
					// Example: redo failing at index 2 undoes index 1, then index 0.
					--i;
					try
					{
						while (i >= 0)
                        {
							commandList[i--].undo();
                        }
					}
					catch (SystemException x)
					{
                        Logger.Instance.Error(x.Message);
                    }
					throw e;
				}
			}
		}

		/**
		 * This returns the result of the sub-command indicated by the current result index.
		 */
		public override List<object> getResult<T>()
		{
            // resultIndex selects what is returned: all results merged, the last sub-command's
            // result, or the result of the sub-command at that index. An index at or past the end
            // gives the shared empty list.
            if (commandList.Count == 0)
			{
				return EMPTY_LIST;
			}
			else if (resultIndex == LAST_COMMAND_ALL)
			{
				return commandList[commandList.Count - 1].getResult<T>();
			}
			else if (resultIndex == MERGE_COMMAND_ALL)
			{
				return getMergedResultCollection();
			}
			else if (resultIndex < commandList.Count)
			{
				return commandList[resultIndex].getResult<T>();
			}
			else
			{
                return EMPTY_LIST;
			}
		}

		/**
		 * This computes the merger of the results of all the sub-commands.
		 */
		protected List<object> getMergedResultCollection()
		{
			// A new list is built, so the shared empty list is never written to.
			var result = new List<object>();
			foreach ( var command in commandList)
			{
                result.AddRange(command.getResult<object>());
			}
			return result;
		}

		/**
		 * This returns the affected objects of the sub-command indicated by the current result index.
		 */
		public override List<object> getAffectedObjects<T>()
		{
            if (commandList.Count == 0)
			{
				return EMPTY_LIST;
			}
			else if (resultIndex == LAST_COMMAND_ALL)
			{
				return commandList[commandList.Count - 1].getAffectedObjects<T>();
			}
			else if (resultIndex == MERGE_COMMAND_ALL)
			{
				return getMergedAffectedObjectsCollection();
			}
			else if (resultIndex < commandList.Count)
			{
				return commandList[resultIndex].getAffectedObjects<T>();
			}
			else
			{
                return EMPTY_LIST;
			}
		}

		/**
		 * This computes the merger of the affected objects of all the sub-commands.
		 */
		protected List<object> getMergedAffectedObjectsCollection()
		{
			var result = new List<object>();
			foreach ( var command in commandList)
			{
                result.AddRange(command.getAffectedObjects<object>());
			}
			return result;
		}

		/**
		 * This determines the appropriate label for the command, based on the current label override and result index.
		 */
		public override string getLabel()
		{
			if (label != null)
			{
				return label;
			}
			
            if (commandList.Count == 0)
			{
				return "_UI_CompoundCommand_label";
			}
			
            if (resultIndex == LAST_COMMAND_ALL || resultIndex == MERGE_COMMAND_ALL)
			{
				// In merge and last modes the label comes from the last sub-command.
				return commandList[commandList.Count - 1].getLabel();
			}
			else if (resultIndex < commandList.Count)
			{
				return commandList[resultIndex].getLabel();
			}
			else
			{
                return "_UI_CompoundCommand_label";
			}
		}

		/**
		 * This determines the appropriate description for the command, based on the current description override and result index.
		 */
		public override string getDescription()
		{
			if (description != null)
			{
				return description;
			}
            if (commandList.Count == 0)
			{
				return "_UI_CompoundCommand_description";
			}
            if (resultIndex == LAST_COMMAND_ALL || resultIndex == MERGE_COMMAND_ALL)
			{
				return commandList[commandList.Count - 1].getDescription();
			}
			else if (resultIndex < commandList.Count)
			{
				return commandList[resultIndex].getDescription();
			}
			else
			{
                return "_UI_CompoundCommand_description";
			}
		}

		/**
		 * This appends a command sub-command.
		 * This throws an InvalidOperationException if the command is already prepared.
		 */
		public void append(Command command)
		{
            // Appending after prepare is refused, because the cached executable flag would not
            // cover the new sub-command.
            if (isPrepared)
			{
				throw new InvalidOperationException("The command is already prepared");
			}
			if (command != null)
			{
				commandList.Add(command);
			}
		}

		/**
		 * This appends a sub-command when the compound command is not yet prepared; if the compound command has already been prepared,
		 * then the command is prepared, executed if appropriate and appended, returning true.
		 */
		public bool appendAndExecute(Command command)
		{
			if (command != null)
			{
                // On the first call the existing sub-commands are prepared and, if all can
                // execute, executed. An empty compound just counts as prepared and executable.
                if (!isPrepared)
				{
					if (commandList.Count == 0)
					{
						isPrepared = true;
                        isExecutable = true;
					}
					else
					{
						isExecutable = prepare();
						isPrepared = true;

						if (isExecutable)
						{
							execute();
						}
					}
				}

				// The new sub-command is executed at once and kept only if it succeeds.
				if (command.canExecute())
				{
					try
					{
						command.execute();
						commandList.Add(command);
						return true;
					}
					catch (SystemException e)
					{
                        // The error is logged; the command is then disposed below and false
                        // returned.
                        Logger.Instance.Error(e.Message);
					}
				}
			}
            // Dispose when appending has failed
			if (command != null)
			{
				command.dispose();
			}
			return false;
		}

		/**
		 * This appends a sub-command when the sub-command is {@link Command#canExecute() able to execute};
		 * otherwise, the command is disposed and not appended.
		 */
		public bool appendIfCanExecute(Command command)
		{
            if (command == null)
            {
                return false;
            }

			// Unlike append, this does not check isPrepared. canExecute also fixes the
			// sub-command's cached prepare result.
			if (command.canExecute())
			{
				commandList.Add(command);
				return true;
			}
			else
			{
				command.dispose();
				return false;
			}
		}

		/**
		 * This disposes each sub-command.
		 */
		public override void dispose()
		{
            // Sub-commands are disposed but stay in the list.
            foreach ( var command in commandList)
			{
				command.dispose();
			}
		}

		/**
		 * If the compound has no sub-commands, this disposes and returns UnexecutableCommand.INSTANCE.
		 * If the compound has only one sub-command, it is detached from this compound, this compound is disposed,
		 * and the detached command is returned; otherwise, this compound command is returned.
		 */
		public Command unwrap()
		{
            switch(commandList.Count)
			{
				case 0:
				{
					dispose();
					return UnexecutableCommand.INSTANCE;
				}
				case 1:
				{
					var result = commandList[0];
					// The sub-command is removed before dispose, so the returned command is not
					// disposed with the compound.
					commandList.RemoveAt(0);
					dispose();
					return result;
				}
			}
			return this;
		}
	}
}
