using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PurgeTypes;
using RevitCore;

namespace PurgeViews
{
    /// <summary>
    /// Shows how far a purge run has come, with a Cancel button that stops it.
    /// </summary>
    public class ProgressDialog : Window
    {
        private readonly ProgressBar _bar = new ProgressBar { Height = 18, Margin = new Thickness(0, 5, 0, 5) };
        private readonly TextBlock _text = new TextBlock();
        private RevitUtilities _core;
        private bool _cancelled;

        public ProgressDialog()
        {
            Width = 400;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Button cancel = new Button { Content = "Cancel", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right };
            cancel.Click += (s, e) =>
            {
                _cancelled = true;
                _core.WorkflowState = WorkflowState.Cancelled;
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(_text);
            panel.Children.Add(_bar);
            panel.Children.Add(cancel);
            Content = panel;
            Closed += (s, e) => IsClosed = true;
        }

        public bool IsClosed { get; private set; }

        /// <summary>
        /// Opens the dialog for a run of total steps; the last two arguments are unused.
        /// </summary>
        public void Start(RevitUtilities core, string text, int total, string caption, object a, object b)
        {
            _core = core;
            Title = caption;
            _text.Text = text;
            _bar.Maximum = total;
            Show();
        }

        /// <summary>
        /// Advances one step and shows the text, then lets the window render and take a Cancel
        /// click.
        /// </summary>
        public ProgressStatus Advance(string text)
        {
            _bar.Value++;
            _text.Text = text;
            Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            return _cancelled ? ProgressStatus.Cancelled : ProgressStatus.Running;
        }

        public bool IsCancelled() => _cancelled;

        /// <summary>
        /// Closes the dialog; closing it again does nothing.
        /// </summary>
        public void CloseIfOpen()
        {
            if (!IsClosed) Close();
        }
    }
}
