// Stand-in for the app's own backend API server, which can't be had: accounts, tokens, personal
// data, favourites, watchlist, bonus card balance and history, notifications and push devices, and
// the sending of a notification as a push to a device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ElviniaApi
{
    public static class AccountEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.On("POST", "/api/v1/users/auth", c =>
            {
                var user = c.S.FindUser(c.Str("email"));
                if (user == null || user.Password != c.Str("password"))
                {
                    throw Call.Bad("Invalid credentials.");
                }
                return SignIn(c, user);
            });
            app.On("POST", "/api/v2/users/signinwithapple", c => throw new ApiError(403, "Sign in with Apple is not available."));
            app.On("POST", "/api/v2/users/facebook-login", c => throw new ApiError(403, "Facebook login is not available."));
            app.On("POST", "/api/v1/users/auth/refresh-token", c =>
            {
                var refresh = c.Str("refresh_token") ?? string.Empty;
                if (!c.S.RefreshTokens.TryGetValue(refresh, out var user) || !c.S.Users.Contains(user))
                {
                    throw new ApiError(401, "Invalid refresh token.");
                }
                c.S.RefreshTokens.Remove(refresh);
                return SignIn(c, user);
            });

            app.On("POST", "/api/v1/users", c =>
            {
                var email = c.Str("email")?.Trim();
                if (!IsEmail(email) || string.IsNullOrWhiteSpace(c.Str("firstName")) || string.IsNullOrWhiteSpace(c.Str("lastName")))
                {
                    throw Call.Bad("Validation Failed: e-mail, first name and last name are required.");
                }
                if ((c.Str("password") ?? string.Empty).Length < 6)
                {
                    throw Call.Bad("Validation Failed: the password must have at least 6 characters.");
                }
                if (c.S.FindUser(email) != null)
                {
                    throw Call.Bad("Validation Failed: this e-mail address is already used.");
                }
                var user = new User { Email = email, Password = c.Str("password"), AppleUserId = c.Str("appleUserId") };
                ApplyPersonalData(c, user);
                user.FavoriteCinemas = c.Strings("preferredComplexList").Where(id => c.S.Seed.Cinemas.Any(x => x.Id == id)).ToList();
                c.S.AddUser(user);
                c.S.Outbox.Add(new Mail { To = email, Subject = "Welcome to Elvinia", Body = "Your account has been created." });
                return Results.StatusCode(201);
            });
            app.On("POST", "/api/v1/users/validate-email", c =>
            {
                var email = c.Str("email");
                return new { result = IsEmail(email) && c.S.FindUser(email) == null };
            });
            app.On("GET", "/api/v1/users", c => c.UserJson(c.NeedUser()));
            app.On("PATCH", "/api/v1/users", c =>
            {
                var user = c.NeedUser();
                if (c.Has("email"))
                {
                    var email = c.Str("email")?.Trim();
                    var owner = c.S.FindUser(email);
                    if (!IsEmail(email) || (owner != null && owner != user))
                    {
                        throw Call.Bad("Validation Failed: this e-mail address can't be used.");
                    }
                    user.Email = email;
                }
                ApplyPersonalData(c, user);
                return c.UserJson(user);
            });
            app.On("DELETE", "/api/v1/users", c =>
            {
                var user = c.NeedUser();
                foreach (var order in c.S.Orders.Values.Where(o => o.User == user && o.HoldsSeats))
                {
                    order.Status = OrderState.Cancelled;
                }
                foreach (var booking in c.S.Bookings.Where(b => b.User == user && !b.IsPaid))
                {
                    booking.Cancelled = true;
                }
                foreach (var token in c.S.Tokens.Where(t => t.Value.User == user).Select(t => t.Key).ToList())
                {
                    c.S.Tokens.Remove(token);
                }
                foreach (var token in c.S.RefreshTokens.Where(t => t.Value == user).Select(t => t.Key).ToList())
                {
                    c.S.RefreshTokens.Remove(token);
                }
                c.S.Users.Remove(user);
                return Results.NoContent();
            });
            app.On("POST", "/api/v1/users/change-password", c =>
            {
                var user = c.NeedUser();
                if (user.Password != c.Str("password"))
                {
                    throw Call.Bad("Invalid credentials.");
                }
                var newPassword = c.Str("newPassword") ?? string.Empty;
                if (c.Str("confirmPassword") != null && c.Str("confirmPassword") != newPassword)
                {
                    throw Call.Bad("Validation Failed: the new passwords do not match.");
                }
                if (newPassword.Length < 6)
                {
                    throw Call.Bad("Validation Failed: the password must have at least 6 characters.");
                }
                user.Password = newPassword;
                return Results.NoContent();
            });
            app.On("POST", "/api/v1/users/reset-password", c =>
            {
                var user = c.S.FindUser(c.Str("email")) ?? throw Call.Bad("Validation Failed: no account uses this e-mail address.");
                user.Password = State.RandomToken(5);
                c.S.Outbox.Add(new Mail { To = user.Email, Subject = "Your new password", Body = user.Password });
                return Results.NoContent();
            });

            app.On("GET", "/api/v1/users/favorites/genres", c =>
            {
                var user = c.NeedUser();
                return c.S.Seed.Genres.Select(g => new { id = g.Id, name = g.Name, isFavorite = user.FavoriteGenres.Contains(g.Id) }).ToList();
            });
            app.On("POST", "/api/v1/users/favorites/genres", c =>
            {
                var user = c.NeedUser();
                user.FavoriteGenres = ApplyFlags(c, user.FavoriteGenres, id => c.S.Seed.Genres.Any(g => g.Id == id));
                return Results.NoContent();
            });
            app.On("GET", "/api/v1/users/favorites/cinemas", c =>
            {
                c.NeedUser();
                return c.S.Seed.Cinemas.Select(c.CinemaJson).ToList();
            });
            app.On("POST", "/api/v1/users/favorites/cinemas", c =>
            {
                var user = c.NeedUser();
                user.FavoriteCinemas = ApplyFlags(c, user.FavoriteCinemas, id => c.S.Seed.Cinemas.Any(x => x.Id == id));
                return Results.NoContent();
            });

            app.On("GET", "/api/v1/users/watchlist", c => c.WatchlistJson(c.NeedUser()));
            app.On("POST", "/api/v1/users/watchlist/movie/{movieId}", c => AddToWatchlist(c, c.MovieById(c.Route("movieId")).Id, false));
            app.On("POST", "/api/v1/users/watchlist/event/{eventId}", c => AddToWatchlist(c, c.EventById(c.Route("eventId")).Id, true));
            app.On("DELETE", "/api/v1/users/watchlist", c =>
            {
                var user = c.NeedUser();
                var ids = c.Array.Select(n => n?["watchlistId"]?.ToString()).ToHashSet();
                user.Watchlist.RemoveAll(w => ids.Contains(w.Id));
                return c.WatchlistJson(user);
            });

            app.On("GET", "/api/v1/users/balance", c => c.BalanceJson(c.NeedUser()));
            app.On("GET", "/api/v1/users/balance/transactions", c =>
            {
                var user = c.NeedUser();
                var to = c.QueryDate("to");
                return user.History
                    .Where(h => to == null || ((DateTimeOffset)h["transactionDate"]).Date <= to.Value)
                    .OrderByDescending(h => (DateTimeOffset)h["transactionDate"])
                    .ToList();
            });
            app.On("GET", "/api/v1/users/balance/concessions", c =>
            {
                c.NeedUser();
                return c.S.Seed.RechargeItems.Select(i => new { id = i.Id, name = i.Name, description = i.Description, priceInCents = i.PriceInCents }).ToList();
            });
            app.On("POST", "/api/v1/users/balance/concessions", c =>
            {
                var user = c.NeedUser();
                if (!user.HasCard)
                {
                    throw Call.Bad("You have no bonus card.");
                }
                var item = c.S.Seed.RechargeItems.FirstOrDefault(i => i.Id == c.Str("concessionId")) ?? throw Call.NotFound("Recharge item");
                var payment = new Payment { Id = c.S.NewId("R"), Kind = "recharge", RechargeItem = item, User = user, AmountCents = item.PriceInCents };
                c.S.Payments[payment.Id] = payment;
                return OrderEndpoints.PaymentInit(c, payment);
            });
            app.On("GET", "/api/v1/users/rewards", c => c.S.Seed.Rewards.Select(r => new { nameAlt = r.NameAlt, pointsCost = r.PointsCost, image = "media/" + r.Image }).ToList());
            app.On("GET", "/api/v1/apple-wallet/create-pass-by-user", c =>
            {
                var user = c.NeedUser();
                if (!user.HasCard)
                {
                    throw Call.Bad("You have no bonus card.");
                }
                return Pass(user.CardNumber, "Bonus card", user.FirstName + " " + user.LastName);
            });

            app.On("GET", "/api/v1/pushes/get-all", c =>
            {
                var user = c.NeedUser();
                var all = user.Notifications.OrderByDescending(n => n.SentDate).ThenByDescending(n => n.Id).ToList();
                var offset = Math.Max(0, c.QueryInt("offset") ?? 0);
                var count = Math.Max(0, c.QueryInt("count") ?? 40);
                return new { total = all.Count, unreadCount = all.Count(n => !n.IsRead), items = all.Skip(offset).Take(count).Select(c.NotificationJson).ToList() };
            });
            app.On("POST", "/api/v1/pushes/mark-push-as-read", c =>
            {
                var ids = Ids(c);
                c.NeedUser().Notifications.Where(n => ids.Contains(n.Id)).ToList().ForEach(n => n.IsRead = true);
                return Results.NoContent();
            });
            app.On("POST", "/api/v1/pushes/delete", c =>
            {
                var ids = Ids(c);
                c.NeedUser().Notifications.RemoveAll(n => ids.Contains(n.Id));
                return Results.NoContent();
            });
            app.On("POST", "/api/v1/pushes/device/{platformId}/{token}", c =>
            {
                var device = new PushDevice { Uuid = Guid.NewGuid().ToString(), PlatformId = c.Route("platformId"), Token = c.Route("token"), User = c.OptionalUser() };
                c.S.Devices[device.Uuid] = device;
                return new { uuid = device.Uuid };
            });
            app.On("POST", "/api/v1/pushes/device/update/{id}/{token}", c =>
            {
                var device = c.S.Devices.GetValueOrDefault(c.Route("id")) ?? throw Call.NotFound("Device");
                device.Token = c.Route("token");
                device.User = c.OptionalUser() ?? device.User;
                return Results.NoContent();
            });
            app.On("DELETE", "/api/v1/pushes/device/{id}", c =>
            {
                c.OptionalUser();
                return c.S.Devices.Remove(c.Route("id")) ? Results.NoContent() : throw Call.NotFound("Device");
            });

            // Sends a notification about its subject to the device of a push token: it is kept for the device's
            // user, and the answer is the push that the push service delivers to the device.
            app.On("POST", "/pushes/send", c =>
            {
                var devices = c.S.Devices.Values.Where(d => d.Token == c.Str("token")).ToList();
                var (type, subject) = (c.Str("type") ?? "GENERAL", c.Str("subject"));
                var (title, message) = type switch
                {
                    "MOVIE_DETAILS" when c.MovieById(subject) is var movie => (movie.Title, movie.Description),
                    "CINEMA_DETAILS" when c.CinemaById(subject) is var cinema => (cinema.Name, cinema.Description),
                    "EVENT_DETAILS" when c.EventById(subject) is var e => (e.Title, e.ShortDescription),
                    _ => ("News", null)
                };
                var push = new Dictionary<string, string> { ["type"] = type, ["title"] = title, ["body"] = message };
                if (subject != null)
                {
                    push["subject"] = subject;
                }
                var user = devices.Count == 0 ? throw Call.NotFound("Device") : devices.Select(d => d.User).LastOrDefault(u => u != null);
                if (user != null)
                {
                    push["id"] = c.S.Notify(user.Email, title, message, type, subject).Id.ToString();
                }
                return push;
            });
        }

        private static object SignIn(Call c, User user)
        {
            if (!user.Activated)
            {
                throw new ApiError(403, "Your account is not activated yet.");
            }
            var (token, refresh) = c.S.IssueTokens(user);
            return new { token = new { token, refresh_token = refresh }, user = c.UserJson(user) };
        }

        private static bool IsEmail(string email) => email != null && email.IndexOf('@') > 0 && email.LastIndexOf('.') > email.IndexOf('@') + 1 && !email.Contains(' ');

        /// <summary>Sets every personal field present in the body; both PATCH bodies send all their keys, nulls included.</summary>
        private static void ApplyPersonalData(Call c, User user)
        {
            void Set(string key, Action<string> set)
            {
                if (c.Has(key))
                {
                    set(c.Str(key));
                }
            }
            Set("firstName", v => user.FirstName = v);
            Set("lastName", v => user.LastName = v);
            Set("mobilePhone", v => user.MobilePhone = v);
            Set("address1", v => user.Address1 = v);
            Set("city", v => user.City = v);
            Set("suburb", v => user.Suburb = v);
            Set("zipCode", v => user.ZipCode = v);
            Set("workZipCode", v => user.WorkZipCode = v);
            Set("gender", v => user.Gender = v);
            Set("dateOfBirth", v => user.DateOfBirth = v != null && v.Length >= 10 && DateTime.TryParseExact(v.Substring(0, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : (DateTime?)null);
            if (c.Has("sendNewsletter"))
            {
                user.SendNewsletter = c.Bool("sendNewsletter");
            }
            if (c.Has("contactByThirdParty"))
            {
                user.ContactByThirdParty = c.Bool("contactByThirdParty");
            }
            if (c.Has("wishToReceiveSMS"))
            {
                user.WishToReceiveSMS = c.Bool("wishToReceiveSMS");
            }
        }

        /// <summary>The favourites bodies list items with isFavorite flags: flagged ones are added, the others removed.</summary>
        private static List<string> ApplyFlags(Call c, List<string> current, Func<string, bool> exists)
        {
            var result = current.ToList();
            foreach (var item in c.Array)
            {
                var id = item?["id"]?.ToString();
                if (id == null || !exists(id))
                {
                    throw Call.Bad("Validation Failed: unknown id " + id + ".");
                }
                var favorite = item["isFavorite"]?.GetValue<bool>() == true;
                result.Remove(id);
                if (favorite)
                {
                    result.Add(id);
                }
            }
            return result;
        }

        private static object AddToWatchlist(Call c, string itemId, bool isEvent)
        {
            var user = c.NeedUser();
            if (!user.Watchlist.Any(w => w.IsEvent == isEvent && w.ItemId == itemId))
            {
                user.Watchlist.Add(new WatchItem { Id = c.S.NewId("w"), IsEvent = isEvent, ItemId = itemId });
            }
            return c.WatchlistJson(user);
        }

        private static HashSet<int> Ids(Call c) => c.Array.Select(n => n?.GetValue<int>() ?? 0).ToHashSet();

        /// <summary>A wallet pass package: a zip holding pass.json (with the barcode) and its manifest; unsigned.</summary>
        public static IResult Pass(string barcode, string title, string text)
        {
            var pass = JsonSerializer.SerializeToUtf8Bytes(new
            {
                formatVersion = 1,
                serialNumber = barcode,
                description = title,
                organizationName = "Elvinia",
                barcode = new { format = "PKBarcodeFormatQR", message = barcode, messageEncoding = "iso-8859-1" },
                generic = new { primaryFields = new[] { new { key = "title", label = title, value = text } } }
            });
            var manifest = Encoding.UTF8.GetBytes("{\"pass.json\":\"" + Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(pass)).ToLowerInvariant() + "\"}");
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                foreach (var (name, bytes) in new[] { ("pass.json", pass), ("manifest.json", manifest) })
                {
                    using var entry = zip.CreateEntry(name).Open();
                    entry.Write(bytes);
                }
            }
            return Results.Bytes(stream.ToArray(), "application/vnd.apple.pkpass");
        }
    }
}
