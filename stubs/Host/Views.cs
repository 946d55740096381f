// Stand-in for the host's wizard and view types: the add/edit-timeline wizard pages, their
// commands, the error display and the WPF control a plug-in's view derives from.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base of a plug-in's WPF views.</summary>
    public class ViewControl : System.Windows.Controls.UserControl
    {
    }
}

namespace Finkit.ManicTime.Common.Core
{
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private bool _canExecute = true;

        public DelegateCommand(Action execute) => _execute = execute;

        public bool CanExecute
        {
            get => _canExecute;
            set
            {
                _canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter) => CanExecute;

        public void Execute(object parameter) => _execute();
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    /// <summary>What the wizard window offers its pages.</summary>
    public interface IWindowHost
    {
    }

    public static class ViewHelper
    {
        /// <summary>The host shows the error in a dialog; the stand-in writes it to its log.</summary>
        public static void ShowError(IWindowHost windowHost, Exception error)
        {
            if (error != null) ApplicationLog.WriteError(error);
        }
    }

    /// <summary>What the add/edit-timeline wizard edits: the timeline opened for editing, and those added or updated.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline)
        {
            if (!UpdatedTimelines.Contains(timeline)) UpdatedTimelines.Add(timeline);
        }
    }

    /// <summary>One page of a wizard.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        private bool _isRefreshing;
        private bool _showCancelButton;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; }
        public IWindowHost WindowHost { get; set; }

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool ShowCancelButton
        {
            get => _showCancelButton;
            set
            {
                _showCancelButton = value;
                OnPropertyChanged(nameof(ShowCancelButton));
            }
        }

        public abstract bool IsLastPage { get; }

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<MessageButtons> CloseRequested;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public abstract Task<bool> CanMoveToNextPage();

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel()
        {
        }

        protected void OnCloseRequested(MessageButtons result) => CloseRequested?.Invoke(result);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
