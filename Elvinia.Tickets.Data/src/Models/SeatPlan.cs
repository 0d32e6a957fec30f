/*
 * Models a seat plan from JSON: rows of seats, each seat with a position, a status and an icon id,
 * plus the icon images the plan uses. SelectedSeatsResponse pairs the resulting order with the
 * updated plan and any error message.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable UnusedAutoPropertyAccessor.Global
namespace Elvinia.Tickets.Data.Models
{
    public class SeatPosition
    {
        [JsonProperty("rowIndex")]
        public int RowIndex { get; set; }

        [JsonProperty("columnIndex")]
        public int ColumnIndex { get; set; }

        [JsonProperty("areaNumber")]
        public int AreaNumber { get; set; }
    }

    public class Seat
    {
        /// <summary>
        /// These are the status codes that IsFree accepts; any other status counts as not free.
        /// </summary>
        private const int FreeStatus = 0;
        private const int WheelchairStatus = 3;
        private const int ChosenStatus = 99;

        [JsonProperty("position")]
        public SeatPosition Position { get; set; }

        [JsonProperty("statusCalculated")]
        public int StatusCalculated { get; set; }

        [JsonProperty("seatIconId")]
        public int SeatIconId { get; set; }

        /// <summary>
        /// Derived locally and excluded from JSON. A seat with ChosenStatus still counts as free,
        /// so StatusCalculated 99 gives true while 1 gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsFree => StatusCalculated == FreeStatus ||
                              StatusCalculated == WheelchairStatus ||
                              StatusCalculated == ChosenStatus;
    }

    public class Row
    {
        [JsonProperty("physicalName")]
        public string PhysicalName { get; set; }

        [JsonProperty("right")]
        public float Right { get; set; }

        [JsonProperty("columnCount")]
        public int ColumnCount { get; set; }

        [JsonProperty("seats")]
        public List<Seat> Seats { get; set; }
    }

    public class SeatIcon
    {
        /// <summary>
        /// Named icon ids that can be matched against SeatIcon.Id and Seat.SeatIconId.
        /// </summary>
        public const int FreeIconId = 0;
        public const int OccupiedIconId = 1;
        public const int ChosenIconId = 2;

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("imageUrl")]
        public string ImageUrl { get; set; }
    }

    public class SeatPlan
    {
        [JsonProperty("rows")]
        public List<Row> Rows { get; set; }

        [JsonProperty("icons")]
        public List<SeatIcon> Icons { get; set; }
    }

    public class SelectedSeatsResponse
    {
        [JsonProperty("order")]
        public Order Order { get; set; }

        [JsonProperty("seatPlan")]
        public SeatPlan SeatPlan { get; set; }

        /// <summary>
        /// Error text read from the "errorMessage" key.
        /// </summary>
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }
    }
}
