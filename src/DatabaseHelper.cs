/*
 * Keeps a single ClientData record in a local SQLite file under the app data directory. Reads
 * return the first row. Saves insert when the table is empty and overwrite that row otherwise. A
 * static lock serializes reads and saves across all instances.
 */
using SQLite;

public class DatabaseHelper
{
    private SQLiteConnection _database;
    private static readonly object Locker = new object();

    public DatabaseHelper()
    {
        string dbPath = Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "clientdata.db3");
        _database = new SQLiteConnection(dbPath);
        // Creates the ClientData table only if it is missing, so rows saved earlier survive when a
        // new helper is made.
        _database.CreateTable<ClientData>();
    }

    public ClientData GetClientData()
    {
        lock (Locker)
        {
            return _database.Table<ClientData>().FirstOrDefault();
        }
    }

    public int SaveClientData(ClientData data)
    {
        lock (Locker)
        {
            // The nested call takes the same lock again, which a Monitor lock allows on the same
            // thread.
            var stored = GetClientData();
            if (stored == null)
            {
                return _database.Insert(data);
            }
            else
            {
                // Copying the stored Id makes Update overwrite the one existing row instead of
                // adding another.
                data.Id = stored.Id;
                return _database.Update(data);
            }
        }
    }
}

public class ClientData
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }
    public string Nombre { get; set; }
    public string ApellidoPaterno { get; set; }
    public string ApellidoMaterno { get; set; }
    public string Celular { get; set; }
    public string Calle { get; set; }
    public string Colonia { get; set; }
    public string NumeroExterior { get; set; }
    public string NumeroInterior { get; set; }
    public string CodigoPostal { get; set; }
    public string Ciudad { get; set; }
    public string Correo { get; set; }
}
