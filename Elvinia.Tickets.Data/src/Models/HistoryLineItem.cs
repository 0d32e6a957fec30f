/*
 * A single line of a history entry: the session time plus the item and movie names.
 */
namespace Elvinia.Tickets.Data.Models
{
    #region --- Using Directives ---

    using System;

    using Newtonsoft.Json;

    #endregion


    public class HistoryLineItem
    {
        #region --- Properties ---

        [JsonProperty("sessionDate")]
        public DateTimeOffset SessionDate { get; set; }


        [JsonProperty("itemName")]
        public string ItemName { get; set; }


        [JsonProperty("movieName")]
        public string MovieName { get; set; }

        #endregion
    }
}
