/*
 * Implements IAlertService on top of the two popup behaviors passed to Initialize, which must run
 * before Show or ShowAcceptCancel. ShowAcceptCancel turns the event-based AcceptCancelBehavior
 * into an awaitable bool.
 */
using Typhoon.PlugIns;
using System;
using System.Threading.Tasks;

namespace Typhoon.Features.UI
{
    public class AlertService : IAlertService
    {
        private AlertBehavior alertBehavior;
        private AcceptCancelBehavior acceptCancelBehavior;

        public void Initialize(AlertBehavior alertBehavior, AcceptCancelBehavior acceptCancelBehavior)
        {
            this.alertBehavior = alertBehavior;
            this.acceptCancelBehavior = acceptCancelBehavior;
        }

        public void Show(string message, string title = null)
        {
            this.alertBehavior.Show(message, title);
        }

        public async Task<bool> ShowAcceptCancel(string message, string acceptString, string cancelString, string title = null)
        {
            var tcs = new TaskCompletionSource<bool>();
            bool result = false;
            // The task completes when OnResult fires, so awaiting it suspends the caller until a
            // button is pressed.
            EventHandler<bool> resultHandler = (sender, accepted) => tcs.SetResult(accepted);

            try
            {
                this.acceptCancelBehavior.OnResult += resultHandler;

                // The handler is attached before Show so that no result can be raised before it is
                // listening.
                this.acceptCancelBehavior.Show(message, title, acceptString, cancelString);

                result = await tcs.Task;
            }
            finally
            {
                // Unsubscribing in finally stops this handler from firing again for later dialogs
                // on the same behavior.
                this.acceptCancelBehavior.OnResult -= resultHandler;
            }

            return result;
        }
    }
}
