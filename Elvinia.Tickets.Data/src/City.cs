/*
 * Maps a JSON response with a "Success" flag and a "List" of items, each holding one "Nume"
 * string.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class City
{
    [JsonProperty("Success")]
    public bool Success { get; set; }

    [JsonProperty("List")]
    public List<CityItem> CityItemList { get; set; }
}

public class CityItem
{
    [JsonProperty("Nume")]
    public string Nume { get; set; }
}
