// Stand-in for the app's own backend API server, which can't be had: seat plans, orders that hold
// seats, reservations, bookings, bonus card payments, and the card-payment provider (billing),
// which answers unpaid until a test marks the payment paid.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ElviniaApi
{
    public static class OrderEndpoints
    {
        private const int PingTimeoutSecs = 5;
        private const int PingTimes = 60;

        public static void Map(WebApplication app, bool testRoutes)
        {
            app.On("GET", "/api/v1/seat-plan/{cinemaId}/{sessionId}", c =>
            {
                c.OptionalUser();
                return SeatPlanJson(c, LocalSession(c, c.Route("cinemaId"), c.Route("sessionId")), null);
            });

            app.On("POST", "/api/v1/orders", c =>
            {
                var cinema = c.CinemaById(c.Str("cinemaId"));
                var order = new Order
                {
                    Id = Guid.NewGuid().ToString("N"),
                    User = c.OptionalUser(),
                    CinemaId = cinema.Id,
                    Expires = c.S.Now.AddSeconds(c.S.Rules.OrderTTL),
                    Status = OrderState.Open
                };
                c.S.Orders[order.Id] = order;
                return c.OrderJson(order);
            });
            app.On("POST", "/api/v1/orders/{orderId}/sessions/{sessionId}/tickets-on-server", SelectSeats);
            app.On("POST", "/api/v1/orders/{orderId}/payment/reserveTickets", c =>
            {
                var user = c.NeedUser();
                var order = OpenOrder(c);
                if (c.S.SessionStatus(order.Session) != string.Empty)
                {
                    throw Call.Bad("Reservations for this session are closed.");
                }
                var left = (order.IsBonusCard ? c.S.Rules.MaxReservedBonusTickets : c.S.Rules.MaxReservedTickets) - c.S.ReservedSeats(user, order.IsBonusCard);
                if (order.Tickets.Count > left)
                {
                    throw Call.Bad("You can reserve " + Math.Max(0, left) + " more tickets.");
                }
                return c.BookingJson(c.S.CreateBooking(order, false, false));
            });
            app.On("POST", "/api/v1/orders/{orderId}/payment/with-bonus-card", c =>
            {
                var user = c.NeedUser();
                var order = OpenOrder(c);
                Charge(user, order.TotalCents);
                var booking = c.S.CreateBooking(order, true, true);
                c.S.RecordTicketPurchase(booking, "Bonus card");
                return c.BookingJson(booking);
            });
            app.On("POST", "/api/v1/orders/{orderId}/payment/start", c =>
            {
                var order = OpenOrder(c);
                order.Email = c.Query("email") ?? order.User?.Email ?? throw Call.Bad("Validation Failed: an e-mail address is required.");
                var payment = new Payment { Id = order.Id, Kind = "order", Order = order, User = order.User, AmountCents = order.TotalCents };
                c.S.Payments[payment.Id] = payment;
                order.Status = OrderState.Paying;
                order.Expires = c.S.Now.AddSeconds(c.S.Rules.OrderPaymentTTL);
                return PaymentInit(c, payment);
            });
            app.On("GET", "/api/v1/orders/{orderId}/payment/status", c =>
            {
                var payment = PaymentOf(c);
                return new { paymentStatus = payment.Paid ? "Success" : payment.Failed || Lapsed(c, payment) ? "Fail" : "Processed" };
            });
            app.On("GET", "/api/v1/orders/{orderId}/payment/status-final", c =>
            {
                var payment = PaymentOf(c);
                return new { statusExtended = payment.Paid ? "Success" : payment.Failed || Lapsed(c, payment) ? "OUT_OF_TIME" : "WAIT_PAYMENT_PROVIDER" };
            });
            app.On("GET", "/api/v1/orders/{orderId}/payment/tickets", c =>
            {
                var booking = OrderOf(c).Booking;
                return booking == null || booking.Cancelled ? throw Call.Bad("The order has no tickets: it is not paid or reserved.") : c.BookingJson(booking);
            });
            app.On("DELETE", "/api/v1/orders/{orderId}", c =>
            {
                if (!c.S.Orders.TryGetValue(c.Route("orderId"), out var order) || !order.HoldsSeats)
                {
                    return false;
                }
                Owned(c, order);
                order.Status = OrderState.Cancelled;
                if (c.S.Payments.TryGetValue(order.Id, out var payment) && !payment.Paid)
                {
                    payment.Failed = true;
                }
                return true;
            });

            app.On("GET", "/api/v1/users/bookings", c =>
            {
                var user = c.NeedUser();
                return c.S.Bookings.Where(b => b.User == user && !b.Cancelled).OrderBy(b => b.Session.Showtime).Select(c.BookingJson).ToList();
            });
            app.On("GET", "/api/v1/users/bookings/cancel/{cinemaId}/{bookingNumber}", c =>
            {
                var booking = UserBooking(c, c.Route("bookingNumber"));
                if (booking.Session.Cinema.Id != c.Route("cinemaId"))
                {
                    throw Call.NotFound("Booking");
                }
                if (booking.IsPaid)
                {
                    throw Call.Bad("Paid tickets can't be cancelled.");
                }
                booking.Cancelled = true;
                booking.Order.Status = OrderState.Cancelled;
                return Results.NoContent();
            });
            app.On("POST", "/api/v1/users/bookings/{bookingId}/payment", c =>
            {
                var booking = Reservation(c);
                var payment = new Payment { Id = booking.Order.Id, Kind = "redemption", Booking = booking, User = booking.User, AmountCents = booking.TotalCents };
                c.S.Payments[payment.Id] = payment;
                booking.RedemptionInProgress = true;
                return PaymentInit(c, payment);
            });
            app.On("POST", "/api/v1/users/bookings/{bookingId}/payment-with-bonus-card", c =>
            {
                var booking = Reservation(c);
                Charge(booking.User, booking.TotalCents);
                booking.IsPaid = true;
                booking.BonusCardBound = true;
                booking.RedemptionInProgress = false;
                c.S.RecordTicketPurchase(booking, "Bonus card");
                return c.BookingJson(booking);
            });

            app.On("GET", "/api/v1/apple-wallet/create-pass/{cinemaId}/{bookingCode}", c =>
            {
                var user = c.NeedUser();
                var booking = c.S.Bookings.FirstOrDefault(b => b.User == user && !b.Cancelled && b.Code == c.Route("bookingCode") && b.Session.Cinema.Id == c.Route("cinemaId"))
                    ?? throw Call.NotFound("Booking");
                return AccountEndpoints.Pass(booking.Code, booking.Session.Movie.Title, booking.Session.Cinema.Name + ", " + booking.Session.Showtime.ToString("g"));
            });
            app.On("GET", "/api/v1/apple-wallet/create-pass-by-order-id/{orderId}", c =>
            {
                var booking = OrderOf(c).Booking ?? throw Call.NotFound("Booking");
                return AccountEndpoints.Pass(booking.Code, booking.Session.Movie.Title, booking.Session.Cinema.Name);
            });

            // The payment provider's pages, and the call only tests make: the provider reports the payment as paid.
            app.On("GET", "/payment/page/{id}", c =>
            {
                var payment = c.S.Payments.GetValueOrDefault(c.Route("id")) ?? throw Call.NotFound("Payment");
                var state = payment.Paid ? "paid" : payment.Failed || Lapsed(c, payment) ? "failed" : "waiting for the payment provider";
                return MediaEndpoints.Html("Card payment", "Payment " + payment.Id + " of " + (payment.AmountCents / 100.0).ToString("0.00") + ": " + state + ".",
                    "<p><a href=\"/payment/page/" + payment.Id + "/pay\">Pay</a></p>");
            });
            // The provider's answer, sent back to the app's return address: paid only if a test marked it so, else declined.
            app.On("GET", "/payment/page/{id}/pay", c =>
            {
                var payment = c.S.Payments.GetValueOrDefault(c.Route("id")) ?? throw Call.NotFound("Payment");
                payment.Failed |= !payment.Paid;
                if (payment.Failed && payment.Booking != null)
                {
                    payment.Booking.RedemptionInProgress = false;
                }
                return Results.Redirect("/purchase/payment/" + (payment.Paid ? "success" : "error") + "?orderId=" + payment.Id);
            });
            if (testRoutes)
            {
                app.On("POST", "/test/orders/{id}/paid", c => c.S.MarkPaid(c.Route("id")) ? new { result = true } : throw Call.Bad("No pending payment " + c.Route("id") + " can be completed."));
            }
        }

        public static Session LocalSession(Call c, string cinemaId, string localId) =>
            c.S.Sessions.FirstOrDefault(s => s.Cinema.Id == cinemaId && s.LocalId == localId) ?? throw Call.NotFound("Session");

        public static object PaymentInit(Call c, Payment payment)
        {
            return new
            {
                paymentPageUrl = c.Base + "payment/page/" + payment.Id,
                orderId = payment.Id,
                restrictions = c.RestrictionsJson(),
                pingTimeoutSecs = PingTimeoutSecs,
                pingTimes = PingTimes
            };
        }

        private static object SelectSeats(Call c)
        {
            var order = OpenOrder(c, true);
            var session = LocalSession(c, order.CinemaId, c.Route("sessionId"));
            var status = c.S.SessionStatus(session);
            if (status == "red" || status == "grey")
            {
                throw Call.Bad("Online sale for this session is closed.");
            }
            var user = order.User;
            var bonus = c.Bool("isBonusCard") == true;
            var children = Math.Max(0, c.Int("numberOfChildSeats"));
            var count = Math.Max(0, c.Int("numberOfSeats")) + children;
            var max = bonus ? c.S.Rules.MaxBonusCardTickets : c.S.Rules.MaxTickets;
            string error = null;
            if (count == 0 || count > max)
            {
                error = "Choose between 1 and " + max + " tickets.";
            }
            else if (bonus && user?.HasCard != true)
            {
                error = "Bonus card tickets need a bonus card.";
            }
            else if (children > 0 && session.Movie.ForAdultsOnly)
            {
                error = "There are no child tickets for this film.";
            }
            if (error == null)
            {
                if (order.Session != session)
                {
                    order.Tickets.Clear();
                    order.Session = session;
                }
                var held = c.S.Held(session);
                foreach (var t in order.Tickets)
                {
                    held.Remove(t.Seat);
                }
                var seats = c.S.SeatsOf(session);
                var asked = (c.Body?["seats"] as System.Text.Json.Nodes.JsonArray ?? new System.Text.Json.Nodes.JsonArray())
                    .Select(n => seats.FirstOrDefault(s => s.Row == (n?["rowIndex"]?.GetValue<int>() ?? -1) && s.Col == (n?["columnIndex"]?.GetValue<int>() ?? -1)))
                    .ToList();
                List<SeatDef> chosen;
                if (asked.Any(s => s == null))
                {
                    chosen = null;
                    error = "There is no such seat.";
                }
                else if (asked.Count == 1 && order.Tickets.Any(t => t.Seat == asked[0]))
                {
                    chosen = new List<SeatDef>();
                }
                else if (asked.Count > 0 && asked.Any(held.ContainsKey))
                {
                    chosen = null;
                    error = "This seat is already taken.";
                }
                else
                {
                    chosen = asked.Count == 0 ? FirstFree(seats, held, count) : asked.Count == 1 ? Block(seats, held, asked[0], count) : asked.Count == count ? asked : null;
                    error = chosen == null ? "There are not enough free seats together here." : null;
                }
                if (chosen != null)
                {
                    order.IsBonusCard = bonus;
                    order.Tickets = chosen.OrderBy(s => s.Row).ThenBy(s => s.Col).Select((s, i) => Ticket(c, s, i < children, bonus)).ToList();
                }
            }
            return new { order = c.OrderJson(order), seatPlan = order.Session == null ? null : SeatPlanJson(c, order.Session, order), errorMessage = error };
        }

        private static List<SeatDef> FirstFree(List<SeatDef> seats, Dictionary<SeatDef, object> held, int count)
        {
            var free = seats.Where(s => !held.ContainsKey(s)).OrderBy(s => s.Wheelchair).ThenBy(s => s.Row).ThenBy(s => s.Col).Take(count).ToList();
            return free.Count == count ? free : null;
        }

        /// <summary>The tapped seat plus its free neighbours in the row (to the right first), with no gap between them.</summary>
        private static List<SeatDef> Block(List<SeatDef> seats, Dictionary<SeatDef, object> held, SeatDef tapped, int count)
        {
            var row = seats.Where(s => s.Row == tapped.Row).OrderBy(s => s.Col).ToList();
            var index = row.IndexOf(tapped);
            for (var start = index; start > index - count; start--)
            {
                if (start < 0 || start + count > row.Count)
                {
                    continue;
                }
                var block = row.GetRange(start, count);
                if (block.All(s => !held.ContainsKey(s)) && block.Last().Col - block.First().Col == count - 1)
                {
                    return block;
                }
            }
            return null;
        }

        private static SeatTicket Ticket(Call c, SeatDef seat, bool child, bool bonus)
        {
            var type = c.S.Seed.TicketTypes.First(t => t.Child == child);
            var area = c.S.Seed.AreaCategories[seat.Area];
            var price = type.PriceInCents + area.SurchargeInCents;
            return new SeatTicket
            {
                Seat = seat,
                Child = child,
                Loyalty = bonus,
                Code = type.Code + (seat.Area > 0 ? "-" + area.DisplayName.ToUpperInvariant() : string.Empty) + (bonus ? "-BC" : string.Empty),
                Description = type.Description + (seat.Area > 0 ? " " + area.DisplayName : string.Empty) + (bonus ? " (bonus card)" : string.Empty),
                PriceInCents = bonus ? price * (100 - c.S.Seed.BonusDiscountPercent) / 100 : price
            };
        }

        private static object SeatPlanJson(Call c, Session session, Order order)
        {
            var held = c.S.Held(session);
            var seats = c.S.SeatsOf(session);
            var rows = seats.GroupBy(s => s.Row).OrderBy(g => g.Key).Select(g => new
            {
                physicalName = g.First().RowName,
                right = 0f,
                columnCount = c.S.Seed.Layouts[session.Hall.Layout][g.Key].Length,
                seats = g.Select(s =>
                {
                    var status = held.TryGetValue(s, out var holder) ? (holder == order ? 99 : 1) : s.Wheelchair ? 3 : 0;
                    var icon = status == 99 ? 2 : status == 1 ? 1 : status == 3 ? 3 : s.Area > 0 ? 4 : 0;
                    return new { position = new { rowIndex = s.Row, columnIndex = s.Col, areaNumber = s.Area }, statusCalculated = status, seatIconId = icon };
                }).ToList()
            }).ToList();
            var icons = new[] { "free", "occupied", "chosen", "wheelchair", "vip" }.Select((name, id) => new { id, imageUrl = "media/seat-icons/" + name + ".svg" }).ToList();
            return new { rows, icons };
        }

        private static Order OrderOf(Call c)
        {
            var order = c.S.Orders.GetValueOrDefault(c.Route("orderId")) ?? throw Call.NotFound("Order");
            Owned(c, order);
            return order;
        }

        private static void Owned(Call c, Order order)
        {
            if (order.User != null && order.User != c.OptionalUser())
            {
                throw Call.NotFound("Order");
            }
        }

        /// <summary>An order still open (not paid, reserved, cancelled or past its time-to-live) and, unless selecting, with tickets.</summary>
        private static Order OpenOrder(Call c, bool selecting = false)
        {
            var order = OrderOf(c);
            if (order.Status == OrderState.Open && order.Expires <= c.S.Now)
            {
                order.Status = OrderState.Expired;
            }
            if (order.Status != OrderState.Open)
            {
                throw Call.Bad(order.Status == OrderState.Expired ? "The order has expired." : "The order is no longer open.");
            }
            if (!selecting && order.Tickets.Count == 0)
            {
                throw Call.Bad("Validation Failed: no seats are selected.");
            }
            return order;
        }

        private static Payment PaymentOf(Call c)
        {
            var payment = c.S.Payments.GetValueOrDefault(c.Route("orderId")) ?? throw Call.NotFound("Payment");
            if (payment.Order != null)
            {
                Owned(c, payment.Order);
            }
            return payment;
        }

        private static bool Lapsed(Call c, Payment payment) => payment.Kind == "order" && !payment.Paid && payment.Order.Expires <= c.S.Now;

        private static Booking UserBooking(Call c, string id)
        {
            var user = c.NeedUser();
            return c.S.Bookings.FirstOrDefault(b => b.Id == id && b.User == user && !b.Cancelled) ?? throw Call.NotFound("Booking");
        }

        private static Booking Reservation(Call c)
        {
            var booking = UserBooking(c, c.Route("bookingId"));
            if (booking.IsPaid)
            {
                throw Call.Bad("This booking is already paid.");
            }
            if (booking.Session.Showtime <= c.S.Now)
            {
                throw Call.Bad("The session has already started.");
            }
            return booking;
        }

        private static void Charge(User user, int cents)
        {
            if (!user.HasCard)
            {
                throw Call.Bad("You have no bonus card.");
            }
            if (user.CardBalance * 100 + 0.5f < cents)
            {
                throw Call.Bad("The bonus card balance is too low.");
            }
            user.CardBalance = (float)Math.Round(user.CardBalance - cents / 100.0, 2);
        }
    }
}
