/*
 * Declares the booking order contract: creating and cancelling the current order, and the
 * seat-selection, session and payment timers attached to it. Timer outcomes are reported as
 * TimerType values through two events. HandleTimerEvent takes a TimerType.
 */
using System;
using System.Threading.Tasks;

namespace Elvinia.Tickets.Services
{
	public enum TimerType
	{
		SelectionOneMinuteLeft,
		SelectionIsOver,
		SessionOneMinuteLeft,
		SessionIsOver,
		PaymentSessionIsOver,

		// The names the screens read for the events above
		TimeRemainingToBookSessionOverOnError = SessionIsOver,
		/// <summary>
		/// Each alias shares the value of the member it names. SessionIsOver and these three
		/// therefore compare equal, cannot be separate switch cases, and ToString gives a single
		/// one of their names.
		/// </summary>
		ReservationIsOver = SessionIsOver,
		PaymentCancelled = SessionIsOver,
		PaymentIsOver = PaymentSessionIsOver,

		// Warnings that screens can handle and no timer raises
		TimeRemainingToBookSessionOverOnWarning,
		/// <summary>
		/// The warning above takes 5, one more than PaymentIsOver's 4, so this member takes 6.
		/// </summary>
		FullSelectionWarning,
	}

	public interface IOrderService {
		string CurrentOrderId { get; set; }

		bool TimerEventsHandlingEnabled { get; set; }

		event EventHandler<TimerType> TimerEventHandled;
		event EventHandler<TimerType> UnhandledTimerEvent;

		Task CreateNewOrder(string cinemaId, bool cancelCurrentOrder);
		Task<bool> TryCancelCurrentOrder();
		void ClearCurrentOrderLocalData();

		void StartSeatSelectionTimers(TimeSpan selectionTimeSpan, TimeSpan sessionTimeSpan);
		void StartPaymentTimer(TimeSpan timeSpan);
		void StopOrderTimers(bool stopPaymentTimer = false);
		void FinishCurrentOrder();

		Task HandleTimerEvent(TimerType timerType);
	}
}
