// Stand-in for the application base library (Elysium.ApplicationBase), which is the maker's and not here.
// Only the members 004 AsfalisProc and 006 JobScheduler call: view model bases, commands and the user notifications.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Elysium.ApplicationBase
{
    /// <summary>
    /// 画面に表示される名前と変更通知を持つViewModel
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual string DisplayName { get; set; }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// 閉じる要求を出せるViewModel
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        public event EventHandler RequestClose;

        protected void OnRequestClose()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// メニューに並ぶ名前付きのコマンド
    /// </summary>
    public class CommandViewModel : ViewModelBase
    {
        public CommandViewModel(string displayName, ICommand command)
        {
            DisplayName = displayName;
            Command = command;
        }

        public ICommand Command { get; private set; }
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public RelayCommand(Action<object> execute, Predicate<object> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    /// <summary>
    /// 利用者への通知 (標準出力とエラー出力に書く)
    /// </summary>
    public class UserInteraction
    {
        public void NotifyError(string title, string message)
        {
            Console.Error.WriteLine("{0}: {1}", title, message);
        }

        public void NotifyInfo(string title, string message)
        {
            Console.WriteLine("{0}: {1}", title, message);
        }
    }
}
