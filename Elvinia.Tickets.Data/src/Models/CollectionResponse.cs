/*
 * Generic page of items with a total count, read from the "total" and "items" JSON keys.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using Newtonsoft.Json;

    #endregion


    public class CollectionResponse<T>
    {
        /// <summary>
        /// Starts empty, with TotalItemsCount at 0.
        /// </summary>
        public CollectionResponse()
        {
            Items = new ObservableCollection<T>();
        }


        /// <summary>
        /// The total is taken once from items.Count, so later changes to Items do not update it. A
        /// null argument throws on the Count read.
        /// </summary>
        public CollectionResponse(ICollection<T> items)
        {
            Items = items;
            TotalItemsCount = items.Count;
        }


        [JsonProperty("total")]
        public int TotalItemsCount { get; set; }

        [JsonProperty("items")]
        public ICollection<T> Items { get; set; }
    }
}
