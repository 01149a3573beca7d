// Stand-in for an Android phone with the app installed: `--data DIR` is the phone's storage (a new folder is a
// fresh phone), `--location LAT,LON` its location fix (none without it), `--refuse-permissions` the person refuses what the app asks. It launches the head's launcher activity and reads commands, one a line: screen, tap <text|name>, hold <text|name> (a long press),
// type <name|placeholder> <text> (a name with spaces in "quotes"), back, answer <button|text>, scan <text>,
// nfc <tag id>, photo <file> (the photo or video the camera or gallery gives, or the picture an open gallery pick gives; "photo" alone cancels), file <file>
// (the file the file picker gives; "file" alone cancels), sign (a stroke on the open signature pad), web <url> (the
// visible web page navigates there, as its links and scripts do), quit.
// After each command it prints the screen.
using System;
using System.IO;
using System.Reflection;
using NortaTro.Device;
using Plugin.FilePicker;
using Plugin.Media;
using SignaturePad.Forms;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

string data = Path.Combine(Path.GetTempPath(), "NortaTroDevice");
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--data")
        data = args[i + 1];
    else if (args[i] == "--location" && args[i + 1].Split(',') is [var latitude, var longitude])
        // the phone's location fix, e.g. --location 48.2082,16.3738
        Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(
            double.Parse(latitude, System.Globalization.CultureInfo.InvariantCulture), double.Parse(longitude, System.Globalization.CultureInfo.InvariantCulture));

var device = AndroidDevice.Start(Assembly.Load("NortaTro.Droid"), data);
// the person refuses the permissions the app asks for
device.RefusesPermissions = Array.IndexOf(args, "--refuse-permissions") >= 0;
Console.Write(device.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    int space = line.IndexOf(' ');
    string command = space < 0 ? line : line.Substring(0, space);
    string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
    if (command != "type" && rest.Length > 1 && rest.StartsWith("\"") && rest.EndsWith("\""))
        rest = rest.Substring(1, rest.Length - 2);
    if (command == "quit")
        break;
    try
    {
        switch (command)
        {
            case "": continue;
            case "screen": Console.Write(device.Screen()); break;
            case "tap": Console.Write(device.Tap(rest)); break;
            case "hold": Console.Write(device.Hold(rest)); break;
            case "back": Console.Write(device.Back()); break;
            case "answer": Console.Write(device.Answer(rest)); break;
            case "nfc": Console.Write(device.Nfc(rest)); break;
            case "web": Console.Write(device.Web(rest)); break;
            case "type":
                int end = rest.StartsWith("\"") ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
                if (end < 0)
                    throw new InvalidOperationException("type <name|placeholder> <text>");
                string target = rest.StartsWith("\"") ? rest.Substring(1, end - 1) : rest.Substring(0, end);
                Console.Write(device.Type(target, rest.Substring(end + 1).Trim()));
                break;
            case "scan":
                device.Run(() =>
                {
                    if (device.TopPage is ZXingScannerPage scannerPage)
                        scannerPage.Scan(rest);
                    else if (!ZXingScannerView.ScanVisible(device.TopPage, rest))
                        throw new InvalidOperationException("kein Scanner offen");
                });
                Console.Write(device.Screen());
                break;
            case "photo":
            case "file":
                string file = rest.Length == 0 ? null : Path.GetFullPath(rest);
                if (file != null && !File.Exists(file))
                    throw new InvalidOperationException("keine Datei: " + rest);
                bool taken = false;
                device.Run(() => taken = command == "photo" ? device.SupplyPick(file) || CrossMedia.Supply(file) : CrossFilePicker.Supply(file));
                if (!taken)
                    Console.WriteLine(command == "photo" ? "(für die nächste Aufnahme bereit)" : "(für die nächste Dateiauswahl bereit)");
                Console.Write(device.Screen());
                break;
            case "sign":
                device.Run(() => SignaturePadView.DrawStroke(device.TopPage, new Point(10, 60), new Point(40, 20), new Point(70, 60), new Point(100, 20), new Point(130, 60)));
                Console.Write(device.Screen());
                break;
            default: throw new InvalidOperationException("unbekannter Befehl: " + command);
        }
    }
    catch (Exception ex) when (ex is InvalidOperationException || ex is FormatException)
    {
        Console.WriteLine("! " + ex.Message);
    }
}
