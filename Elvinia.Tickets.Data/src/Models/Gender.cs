namespace Elvinia.Tickets.Data.Models
{
    /// <summary>
    /// None is the default when no gender is given.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Не указан.
        /// </summary>
        None,

        /// <summary>
        /// Мужской.
        /// </summary>
        Male,

        /// <summary>
        /// Женский.
        /// </summary>
        Female,

        Undefined = None,
    }
}
