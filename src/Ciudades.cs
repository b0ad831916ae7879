/*
 * Shape of a city entry for System.Text.Json: the ciudad, habilitado and demanda JSON fields map
 * to a name and two flags.
 */
using System.Text.Json;
using static MauiApp1.MainPage;
using System.Text.Json.Serialization;

public class Ciudades
{
	[JsonPropertyName("ciudad")]
	public string Ciudad { get; set; }
	
	[JsonPropertyName("habilitado")]
	public bool Habilitado { get; set; }

	[JsonPropertyName("demanda")]
	public bool Demanda { get; set; }
}
