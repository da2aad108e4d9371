/*
 * Shows the WindowUsers dialog on its own STA thread and lets the calling thread wait for it and
 * read its result. The three static fields are shared by all calls, so StartWindow must run before
 * ThreadJoin and GetResult. Only one dialog is tracked at a time, and a second StartWindow
 * replaces the stored thread and window.
 */
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Resourses;
using Brarovo.Front.Api.ElzabCashRegisterPlugin.Windows.View;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Helpers
{
    static class PluginStartWindowHelpers
    {
        static WindowUsers _windowUsers;
        static Thread _thread;
        static CancellationTokenSource _cancellationTokenSource;

        public static void StartWindow()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            
            _thread = new Thread(() =>
            {
                _windowUsers = new WindowUsers() {ShowActivated = true};

                _windowUsers.Closed += (sender, args) =>
                {
                    _cancellationTokenSource.Cancel();
                };
               
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    PutWindowForeground(_windowUsers);
                });
                
                // ShowDialog blocks this thread until the window closes. Shutting down this
                // thread's dispatcher afterwards releases it before the thread ends.
                _windowUsers.ShowDialog();

                Dispatcher.CurrentDispatcher.InvokeShutdown();
            });

            // WPF windows have to run on a single-threaded apartment thread.
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
        }

        public static void ThreadJoin()
        {
            _thread.Join();
        }
      
        public static Tuple<int, DateTime, DateTime> GetResult()
        {
            // Reads the dialog's result. Call it only after ThreadJoin, because before that the
            // window may still be open or not yet created.
            return _windowUsers.Result;
        }

        /// <summary>
        /// Активация окна, перевод окна на передний план и установка фокуса
        /// </summary>
        static void PutWindowForeground(Window window)
        {
            try
            {
                window.Activate();
                window.Topmost = true;
                window.Focus();
            }
            catch (Exception)
            {
                // игнорируем все ошибки.. так как это попытка активации,
                // здесь нет ничего важного
            }
        }
    }
}
