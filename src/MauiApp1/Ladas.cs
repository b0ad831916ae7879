/*
 * Record holding an Id, an optional city name, an integer Lada and a Bloqueo flag.
 */
namespace MauiApp1;

public class Ladas
{
	public int Id { get; set; }
	public string? Ciudad { get; set; }
	public int Lada { get; set; }
	public bool Bloqueo { get; set; }
}
