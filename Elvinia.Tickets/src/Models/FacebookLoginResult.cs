/*
 * Holds the outcome of a Facebook login: its state, the user's profile fields, the access token
 * with its expiry, and an error text.
 */
using System;

namespace Elvinia.Tickets.Models
{
	public class FacebookLoginResult
	{
		public FacebookLoginState LoginState { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string Email { get; set; }
		public string ImageUrl { get; set; }
		public string UserId { get; set; }
		public string Token { get; set; }
		public DateTimeOffset ExpireAt { get; set; }
		public string ErrorString { get; set; }
	}
}
