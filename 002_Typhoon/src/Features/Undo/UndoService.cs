/*
 * Keeps up to 256 undoable commands in a fixed circular buffer, with a cursor between undo and
 * redo history. start marks the oldest slot, size counts stored commands, and current counts the
 * applied ones. Positions below current can be undone; positions from current up to size can be
 * redone. Do runs a command and records it, AddToUndoStack records an already-run command, and the
 * two Clear methods drop all entries or only those of one type.
 */
using System.Collections.Generic;
using Microsoft.Extensions.Logging;

namespace Typhoon.Features.Undo
{
    public class UndoService
    {
        private readonly ILogger logger;

        private const int Capacity = 256;

        /// <summary>
        /// The slot for logical position i is (start + i) % Capacity.
        /// </summary>
        private readonly IUndoCommand[] commands;

        private int start;

        private int size;

        private int current;

        public UndoService(ILoggerFactory loggerFactory)
        {
            this.logger = loggerFactory.CreateLogger("UndoService");

            this.commands = new IUndoCommand[Capacity];
            this.start = 0;
            this.size = 0;
            this.current = 0;
        }

        public bool CanUndo
        {
            get
            {
                return this.current > 0;
            }
        }

        public bool CanRedo
        {
            get { return this.current < this.size; }
        }

        public IEnumerable<IUndoCommand> RedoCommands
        {
            get
            {
                int stackIndex;
                IUndoCommand command;
                // Yields commands from the next one to redo up to the newest, oldest first. It is
                // lazy, so it reads the buffer as it stands during enumeration.
                for (int i = this.current; i < this.size; ++i)
                {
                    stackIndex = (this.start + i) % Capacity;
                    command = this.commands[stackIndex];

                    yield return command;
                }
            }
        }

        public void Do(IUndoCommand command)
        {
            this.logger.LogTrace("Do");
            command.Do();
            this.AddToUndoStack(command);
        }

        public void AddToUndoStack(IUndoCommand command)
        {
            // Recording after an undo discards the redo tail. With size 5 and current 3, size
            // becomes 3 and the new command lands at position 3.
            if (this.current < this.size)
            {
                this.size = this.current;
            }

            // When the buffer is full, the oldest command is dropped by moving start forward.
            // Start 0 and size 256 become start 1 and size 255, and the new command goes to (1 +
            // 255) % 256 = 0, the slot that held the dropped command.
            if (this.size == Capacity)
            {
                this.start = (this.start + 1) % Capacity;
                this.size--;
            }

            int stackIndex = (this.start + this.size) % Capacity;

            this.commands[stackIndex] = command;
            this.size++;
            // A new record always leaves nothing to redo.
            this.current = this.size;
        }

        public void Undo()
        {
            if (!this.CanUndo)
            {
                return;
            }

            this.logger.LogTrace("Undo");
            // current is decremented before indexing because it counts applied commands, so
            // position current - 1 is the latest applied one.
            this.current--;
            int undoIndex = (this.start + this.current) % Capacity;
            this.commands[undoIndex].Undo();
        }

        public void Redo()
        {
            if (!this.CanRedo)
            {
                return;
            }
            this.logger.LogTrace("Redo");

            int undoIndex = (this.start + this.current) % Capacity;
            // Redo calls Do again on the command at position current, then moves past it.
            this.commands[undoIndex].Do();
            this.current++;
        }

        public void Clear()
        {
            // Only the counters are reset. The array keeps referencing old commands until they are
            // overwritten.
            this.start = 0;
            this.size = 0;
            this.current = 0;
        }

        /// <summary>
        /// Removes every command of type T and compacts the survivors into slots starting at 0,
        /// keeping their order. current drops by the number of removed commands that were below it.
        /// For example, with size 5, current 3 and T at positions 0 and 3, only one removal counts,
        /// so size becomes 3 and current becomes 2.
        /// </summary>
        public void Clear<T>()
        {
            var newStack = new IUndoCommand[Capacity];
            int j = 0;
            int removedBelowCurrent = 0;

            for (int i = 0; i < this.size; ++i)
            {
                int stackIndex = (this.start + i) % Capacity;
                var command = this.commands[stackIndex];

                if (!typeof(T).IsInstanceOfType(command))
                {
                    newStack[j++] = command;
                }
                else if (i < this.current)
                {
                    removedBelowCurrent++;
                }
            }

            System.Array.Copy(newStack, this.commands, j);

            this.start = 0;
            this.size = j;
            this.current -= removedBelowCurrent;
            if (this.current > this.size)
            {
                this.current = this.size;
            }
        }
    }
}
