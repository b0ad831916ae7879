// The stand-in phone: reads one command a line from standard input and prints what the screen shows.
string data = Environment.GetEnvironmentVariable("PHONE_DATA") ?? Path.Combine(Directory.GetCurrentDirectory(), ".phone-data");
var phone = Phone.Phone.Start(data);
Console.Write(phone.Do("show"));
for (string line; !phone.Quit && (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length == 0)
        continue;
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + line);
    Console.Write(phone.Do(line));
}
