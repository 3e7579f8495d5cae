// Stand-in for Jotunn's console commands: the mod adds them to CommandManager, and the game's
// console finds and runs them through it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Jotunn.Entities;

namespace Jotunn.Entities
{
    public abstract partial class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public abstract void Run(string[] args);
    }
}

namespace Jotunn.Managers
{
    public partial class CommandManager
    {
        private static CommandManager instance;

        public static CommandManager Instance => instance ??= new CommandManager();

        private readonly List<ConsoleCommand> comandos = new List<ConsoleCommand>();

        public ReadOnlyCollection<ConsoleCommand> CustomCommands => comandos.AsReadOnly();

        public bool AddConsoleCommand(ConsoleCommand cmd)
        {
            if (cmd == null || comandos.Any(c => string.Equals(c.Name, cmd.Name, StringComparison.OrdinalIgnoreCase)))
                return false;
            comandos.Add(cmd);
            return true;
        }

        /// <summary>
        /// Stand-in only: runs a console line. The first word names the command and the rest are
        /// its arguments. Returns false when no added command has that name.
        /// </summary>
        public bool Executar(string linha)
        {
            string[] partes = (linha ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (partes.Length == 0) return false;
            ConsoleCommand comando = comandos.FirstOrDefault(c => string.Equals(c.Name, partes[0], StringComparison.OrdinalIgnoreCase));
            if (comando == null) return false;
            comando.Run(partes.Skip(1).ToArray());
            return true;
        }
    }
}
