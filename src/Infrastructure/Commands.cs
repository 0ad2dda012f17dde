using System;
using System.Collections.Generic;
using System.Windows.Input;
using PwdiProjectPresentation.ObservableCommands;

namespace PwdiProjectPresentation
{
    public class RelayCommand : ICommand
    {
        private readonly Func<object, bool> _canExecute;
        private readonly Action<object> _execute;

        public RelayCommand(Func<object, bool> canExecute, Action<object> execute)
        {
            _canExecute = canExecute;
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public virtual bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public virtual void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum CommandId
    {
        Open,
        OpenReadOnly,
        CreateLocalCopy,
        Delete,
        ShowInExplorer,
        SetAsActiveVersion,
        Rename,
        Reload,
        ReloadAll,
        ManageLinksVersions,
        Create,
        Edit,
        DocumentProperties
    }

    /// <summary>
    /// A menu command on one object, run with that object; the host's observer is told each command that ran.
    /// </summary>
    public class ObservableCommand : RelayCommand
    {
        public ObservableCommand(Func<object, bool> canExecute, Action<object> execute, object parameter, CommandId id = CommandId.Create)
            : base(canExecute, execute)
        {
            Paramater = parameter;
            Id = id;
        }

        /// <summary>
        /// The host program that watches the commands; null when there is none.
        /// </summary>
        public static ICommandObserver Observer { get; set; }

        public object Paramater { get; set; }
        public CommandId Id { get; }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(Paramater);
        }

        public override void Execute(object parameter)
        {
            base.Execute(Paramater);
            Observer?.CommandExecuted(Id, Paramater);
        }
    }

    public class ContextMenuItem
    {
        public string Name { get; set; }
        public object Parameter { get; set; }
        public ObservableCommand ItemCommand { get; set; }
        public bool IsSeparator { get; set; }

        public static ContextMenuItem Separator { get { return new ContextMenuItem { IsSeparator = true }; } }
    }
}

namespace PwdiProjectPresentation.ObservableCommands
{
    /// <summary>
    /// The host program: it does the work of Open, Open read-only and Create local copy when told
    /// that they ran, prints, and may add its own menu entries.
    /// </summary>
    public interface ICommandObserver
    {
        List<string> SupportedPrinters { get; }
        void AddCustomItemsToMenu(object obj, List<ContextMenuItem> items);
        void CommandExecuted(CommandId id, object parameter);
    }
}
