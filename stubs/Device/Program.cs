// Stand-in for the phone: reads the user's commands a line at a time and hands them to the phone.
// Start: ELDELIO_API_URL=http://127.0.0.1:5080/ dotnet run --project stubs/Device
using EldeLio.Device;

string folder = Environment.GetEnvironmentVariable("ELDELIO_DEVICE_DIR")
    ?? Path.Combine(Path.GetTempPath(), "eldelio-device");
string apiUrl = Environment.GetEnvironmentVariable("ELDELIO_API_URL") ?? "http://127.0.0.1:5080/";

var phone = new Phone(apiUrl, folder, Console.Out);
phone.Start();
string? line;
while (phone.IsOn && (line = Console.ReadLine()) != null)
{
    phone.Run(line);
}
