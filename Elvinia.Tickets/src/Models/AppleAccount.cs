namespace Elvinia.Tickets.Models
{
    /// <summary>
    /// What a sign-in with Apple tells about the user.
    /// </summary>
    public class AppleAccount
    {
        public string UserId { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }
    }
}
