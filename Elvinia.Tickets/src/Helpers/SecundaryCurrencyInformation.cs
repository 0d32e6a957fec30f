namespace Elvinia.Tickets.Helpers
{
	/// <summary>
	/// The second currency prices are also shown in, and its rate to the first.
	/// </summary>
	public class SecundaryCurrencyInformation
	{
		public string SecundaryCurrencyCode { get; set; }

		public float ConversionFactor { get; set; }
	}
}
