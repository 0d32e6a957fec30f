/*
 * Keeps the current ticket order's id in secure settings and runs countdown timers for seat
 * selection, the session and payment, turning each timer firing into a user alert. Running timers
 * are held in a map keyed by TimerType, and each start method first cancels the earlier timers
 * through StopOrderTimers. When a timer fires, HandleTimerEvent cancels any alert still pending,
 * queues on a static semaphore, shows the alert after a short delay and then raises
 * TimerEventHandled. While handling is disabled, it raises UnhandledTimerEvent instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AdvancedTimerPlugin;
using AdvancedTimerPlugin.Abstractions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Data.SharedPreferences;
using Elvinia.Tickets.Resources;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Elvinia.Tickets.Services
{
    public class OrderService : IOrderService
    {
        /// <summary>
        /// Delay in milliseconds before an alert appears: 1000 on iOS, 500 elsewhere. A newer timer
        /// event arriving within this window cancels the pending alert.
        /// </summary>
        private static readonly int AlertCancellationDelay = Device.RuntimePlatform == Device.iOS ? 1000 : 500;
        private static readonly TimeSpan _minuteTimeSpan = TimeSpan.FromMinutes(1);

        private readonly IElviniaApiService _apiService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// Static, so alerts from all OrderService instances are shown one at a time.
        /// </summary>
        private static readonly SemaphoreSlim _alertSemaphore = new SemaphoreSlim(1, 1);

        private readonly Dictionary<TimerType, AdvancedTimer> _orderTimers;
        /// <summary>
        /// Token sources for alerts that are waiting or on screen. HandleTimerEvent cancels them so
        /// the newest timer event replaces older ones.
        /// </summary>
        private readonly List<CancellationTokenSource> _cancellationTokenSources;

        public OrderService(IElviniaApiService apiService, IUserDialogs userDialogs)
        {
            _apiService = apiService;
            _userDialogs = userDialogs;

            _orderTimers = new Dictionary<TimerType, AdvancedTimer>();
            _cancellationTokenSources = new List<CancellationTokenSource>();
        }

        public string CurrentOrderId {
            get => SecureSettings.CurrentOrderId;
            set => SecureSettings.CurrentOrderId = value;
        }

        public bool TimerEventsHandlingEnabled { get; set; }
        public bool IsPaymentTimerStarted { get; set; }

        public event EventHandler<TimerType> TimerEventHandled;
        public event EventHandler<TimerType> UnhandledTimerEvent;

        public async Task CreateNewOrder(string cinemaId, bool cancelCurrentOrder)
        {
            if (cancelCurrentOrder)
            {
                await TryCancelCurrentOrder();
            }

            // Отправляем запрос на создание заказа только после того как отменили предыдущиz заказ
            ClearCurrentOrderLocalData();
            var order = await _apiService.CreateOrder(cinemaId);
            CurrentOrderId = order.OrderId;
        }

        /// <summary>
        /// Returns false when there is no current order or when the API call throws. Local order
        /// data is cleared only after the cancel call returns.
        /// </summary>
        public async Task<bool> TryCancelCurrentOrder()
        {
            if (!string.IsNullOrEmpty(CurrentOrderId))
            {
                try
                {
                    var result = await _apiService.CancelOrder(CurrentOrderId);
                    ClearCurrentOrderLocalData();
                    return result;
                }
                catch
                {
                }
            }

            return false;
        }

        public void ClearCurrentOrderLocalData()
        {
            CurrentOrderId = string.Empty;
        }

        public void StartSeatSelectionTimers(TimeSpan selectionTimeSpan, TimeSpan sessionTimeSpan)
        {
            StopOrderTimers(stopPaymentTimer: true);
            // Selection timers start only when the session is longer than selection. Example:
            // selection 10 min and session 15 min give alerts at 9, 10, 14 and 15 minutes.
            if (sessionTimeSpan > selectionTimeSpan)
            {
                _orderTimers[TimerType.SelectionOneMinuteLeft] =
                    StartTimer(TimerType.SelectionOneMinuteLeft, selectionTimeSpan.Subtract(_minuteTimeSpan));
                _orderTimers[TimerType.SelectionIsOver] =
                    StartTimer(TimerType.SelectionIsOver, selectionTimeSpan);
            }

            _orderTimers[TimerType.SessionOneMinuteLeft] =
                StartTimer(TimerType.SessionOneMinuteLeft, sessionTimeSpan.Subtract(_minuteTimeSpan));
            _orderTimers[TimerType.SessionIsOver] =
                StartTimer(TimerType.SessionIsOver, sessionTimeSpan);
        }

        public void StartPaymentTimer(TimeSpan timeSpan)
        {
            // Cancels any running payment timer before the new one replaces it in the map.
            StopOrderTimers(stopPaymentTimer: true);
            _orderTimers[TimerType.PaymentSessionIsOver] = StartTimer(TimerType.PaymentSessionIsOver, timeSpan);
        }


        /// <summary>
        /// Cancels the stored timers and re-enables timer event handling. With the default
        /// argument, the payment timer is left running and stays registered.
        /// </summary>
        public void StopOrderTimers(bool stopPaymentTimer = false)
        {
            TimerEventsHandlingEnabled = true;
            _orderTimers.TryGetValue(TimerType.PaymentSessionIsOver, out var paymentTimer);
            foreach (var timer in _orderTimers.Values)
            {
                // Finds this timer's key by value to tell whether it is the payment timer.
                if (_orderTimers.FirstOrDefault(t => t.Value == timer).Key != TimerType.PaymentSessionIsOver || stopPaymentTimer)
                    AdvancedTimerManager.Current.Cancel(timer);
            }

            _orderTimers.Clear();
            // Clear removed every entry, so a payment timer that was kept running is put back into
            // the map.
            if (!stopPaymentTimer && paymentTimer != null)
                _orderTimers[TimerType.PaymentSessionIsOver] = paymentTimer;
            _cancellationTokenSources.Clear();
        }

        public void FinishCurrentOrder()
        {
            StopOrderTimers(stopPaymentTimer: true);
            ClearCurrentOrderLocalData();
        }

        public async Task HandleTimerEvent(TimerType timerType)
        {
            if (!TimerEventsHandlingEnabled)
            {
                UnhandledTimerEvent?.Invoke(this, timerType);
                return;
            }

            // Cancelling earlier sources ends any alert still in its delay or on screen, so rapid
            // timer events collapse into the latest one.
            for (var i = 0; i < _cancellationTokenSources.Count; i++)
            {
                _cancellationTokenSources[i]?.Cancel();
            }

            _cancellationTokenSources.Clear();
            await _alertSemaphore.WaitAsync();

            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSources.Add(cancellationTokenSource);
            try
            {
                var cancellationToken = cancellationTokenSource.Token;
                // If a later timer event cancels this token during the delay or while the alert is
                // open, OperationCanceledException skips TimerEventHandled.
                await Task.Delay(AlertCancellationDelay, cancellationToken);
                var alertConfig = new AlertConfig
                {
                    Title = StringResources.PurchaseTimer_Timer,
                    Message = GetTimerEventMessage(timerType),
                };
                await _userDialogs.AlertAsync(alertConfig, cancellationToken);
                TimerEventHandled?.Invoke(this, timerType);
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            finally
            {
                if (cancellationTokenSource != null)
                {
                    // The source leaves the list before the semaphore is released, so the next
                    // queued event never sees it.
                    _cancellationTokenSources.Remove(cancellationTokenSource);
                    cancellationTokenSource.Dispose();
                    cancellationTokenSource = null;
                }

                _alertSemaphore.Release();
            }
        }

        /// <summary>
        /// Timer types not listed yield an empty message.
        /// </summary>
        private string GetTimerEventMessage(TimerType timerType)
        {
            switch (timerType)
            {
                case TimerType.SelectionOneMinuteLeft:
                    return StringResources.PurchaseTimer_SelectionOneMinuteLeft;
                case TimerType.SelectionIsOver:
                    return StringResources.PurchaseTimer_SelectionIsOver;
                case TimerType.SessionOneMinuteLeft:
                    return StringResources.PurchaseTimer_SessionOneMinuteLeft;
                case TimerType.SessionIsOver:
                    return StringResources.PurchaseTimer_SessionIsOver;
                case TimerType.PaymentSessionIsOver:
                    return StringResources.PurchaseTimer_PaymentSessionIsOver;
                default:
                    return string.Empty;
            }
        }

        private AdvancedTimer StartTimer(TimerType timerType, TimeSpan interval)
        {
            // When the interval elapses, the timer calls HandleTimerEvent with the type it was
            // started for.
            return AdvancedTimerManager.Current.StartNew(interval, async () => { await HandleTimerEvent(timerType); }, true);
        }
    }
}
