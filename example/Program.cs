// The host's part: starts an activity of the app on the stand-in device, prints the screen after
// each step, and takes lines from standard input:
//   tap <id or text>, type <id or hint> <text>, swipe down <id or text>, menu, back, restore, wait <seconds>, quit
// Usage: Example ACTIVITY [Extra=value ...] [--pref key=value] [--network online|connecting|offline] [--runtime-auth header]
using Android.App;

var extras = new Dictionary<string, string>();
string dataDir = Path.GetFullPath(Environment.GetEnvironmentVariable("DEVICE_DATA") ?? ".run/device");
Device.Boot(typeof(Core.CoreApplication).Assembly, dataDir);
// What the app writes to the console goes to the device's log, as it would to logcat.
TextWriter screen = Console.Out;
Console.SetOut(new StreamWriter(Path.Combine(Directory.CreateDirectory(dataDir).FullName, "logcat.txt")) { AutoFlush = true });
string runtimeAuthHeader = null;
for (int i = 1; i < args.Length; i++)
{
	string[] pair = i + 1 < args.Length && args[i].StartsWith("--") ? args[i + 1].Split('=', 2) : args[i].Split('=', 2);
	switch (args[i])
	{
		case "--pref": Device.SetPref(pair[0], pair[1]); i++; break;
		case "--network": Device.Network = args[++i]; break;
		case "--runtime-auth": runtimeAuthHeader = args[++i]; break;
		default: extras[pair[0]] = pair[1]; break;
	}
}
// The sign-in stand-in: a header the app holds at runtime only.
Device.CreateApp();
Device.Run(() => ((Core.CoreApplication)Device.App).RuntimeAuthHeader = runtimeAuthHeader);
Device.Start(args[0], extras);
Settle();
screen.Write(Device.Print());

string line;
while ((line = Console.ReadLine()?.Trim()) != null && line != "quit")
{
	if (line == "") continue;
	screen.WriteLine("> " + line);
	string[] words = line.Split(' ', 2);
	string rest = words.Length > 1 ? words[1] : "";
	bool found = true;
	switch (words[0])
	{
		case "tap": found = Device.Tap(rest); break;
		case "type":
			// The key is the first word, or a "quoted" hint with spaces.
			int end = rest.StartsWith('"') ? rest.IndexOf('"', 1) + 1 : rest.IndexOf(' ') < 0 ? rest.Length : rest.IndexOf(' ');
			found = Device.Type(rest.Substring(0, end).Trim('"'), rest.Substring(end).TrimStart());
			break;
		case "swipe": found = Device.SwipeDown(rest.StartsWith("down ") ? rest.Substring(5) : rest); break;
		case "menu": Device.Menu(); break;
		case "back": Device.Back(); break;
		case "restore": Device.Restore(); break;
		case "wait": Thread.Sleep((int)(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture) * 1000)); break;
		default: found = false; break;
	}
	if (!found) screen.WriteLine("not found: " + line);
	Settle();
	screen.Write(Device.Print());
}

// Lets the UI queue, network answers and short animations finish before the screen is printed.
static void Settle()
{
	Device.WaitIdle();
	Thread.Sleep(500);
	Device.WaitIdle();
}
