/*
 * Paging window: a start offset plus a page size that defaults to 40.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    #endregion


    public class DataRange
    {
        public DataRange()
        {
            ItemsCount = 40;
        }


        public int Offset { get; set; }

        public int ItemsCount { get; set; }
    }
}
