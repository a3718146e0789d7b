namespace EditVoicepack
{
	/// <summary>
	/// This is a list of all the types of possible modification.
	/// </summary>
	public enum ModificationTypes 
	{
		/// <summary>
		/// The order of these values sets their underlying numbers, so reordering would change any
		/// stored or compared values.
		/// </summary>
		Airline,
		AircraftManufacturer,
		AircraftModel,
		AirportIcao,
		AirportName
	}
}
