using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using BaseTools.Core.DI;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Xunit;

namespace Elvinia.Tickets.Tests
{
    [Collection("App")]
    public class OrderTimerTests
    {
        private readonly AppFixture _app;

        public OrderTimerTests(AppFixture app)
        {
            _app = app;
        }

        [Theory]
        [InlineData(TimerType.SelectionOneMinuteLeft, nameof(StringResources.PurchaseTimer_SelectionOneMinuteLeft))]
        [InlineData(TimerType.SessionIsOver, nameof(StringResources.PurchaseTimer_SessionIsOver))]
        public async Task TimerEvent_ShowsItsMessage_AndIsReportedOnceDismissed(TimerType timerType, string messageKey)
        {
            var orderService = ServiceFactory.Instance.Resolve<IOrderService>();
            var dialogs = (UserDialogsImpl)UserDialogs.Instance;
            TimerType? handled = null;
            EventHandler<TimerType> onHandled = (s, e) => handled = e;
            orderService.TimerEventHandled += onHandled;
            orderService.TimerEventsHandlingEnabled = true;
            try
            {
                var handling = orderService.HandleTimerEvent(timerType);
                Assert.True(_app.WaitFor(() => dialogs.OpenDialogs.Any(d => d.Kind == DialogKind.Alert)));

                var alert = dialogs.OpenDialogs.Single(d => d.Kind == DialogKind.Alert);
                Assert.Equal(StringResources.ResourceManager.GetString(messageKey), alert.Message);
                Assert.Null(handled);

                alert.Press(alert.Buttons.First());
                await handling;
                Assert.Equal(timerType, handled);
            }
            finally
            {
                orderService.TimerEventHandled -= onHandled;
                orderService.TimerEventsHandlingEnabled = false;
            }
        }
    }
}
