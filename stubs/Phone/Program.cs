// The stand-in phone's console: it turns the phone on with the app installed, then prints the
// screen after each step and reads what the person does, one command a line.
using StandIn;

// Reads one command per line from standard input, sends it by its first word to the phone from
// Device.Start, and prints the screen again after each line. A command with bad arguments prints
// the exception's message, and the loop goes on until quit or the end of input.
var phone = Device.Start(Environment.GetEnvironmentVariable("PHONE_STORAGE") ?? "phone-storage", typeof(elraLor.MainApplication).Assembly);
Console.WriteLine("Commands: type ID TEXT | tap ID-OR-BUTTON-OR-LINK | done ID | pick ID N | back | background | foreground | offline | online");
Console.WriteLine("  open URL | push BODY [KEY=VALUE ...] | notification N | allow | deny | js METHOD | upload | file PATH | camera | signin ACCOUNT");
Console.WriteLine("  cancel | calendar | log | start | quit");
Console.Write(phone.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    var rest = string.Join(' ', words.Skip(1));
    var last = string.Join(' ', words.Skip(2));
    try
    {
        switch (words[0])
        {
            case "type": phone.Type(words[1], last); break;
            case "tap": phone.Tap(rest); break;
            case "done": phone.Done(words[1]); break;
            case "pick": phone.Pick(words[1], int.Parse(words[2])); break;
            case "back": phone.Back(); break;
            case "background": phone.Background(); break;
            case "foreground": phone.Foreground(); break;
            case "offline": phone.Online = false; break;
            case "online": phone.Online = true; break;
            case "open": phone.OpenUrl(rest); break;
            case "push":
                var data = words.Skip(1).Where(w => w.Contains('=')).Select(w => w.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv[1]);
                phone.Push(string.Join(' ', words.Skip(1).Where(w => !w.Contains('='))), data);
                break;
            case "notification": phone.TapNotification(int.Parse(words[1])); break;
            case "allow" or "deny": phone.Answer("permission", words[0]); break;
            case "js": phone.CallJavascript(words[1]); break;
            case "upload": phone.ChooseFile(); break;
            case "file": phone.Answer("chooser", rest); break;
            case "camera": phone.Answer("chooser", "camera"); break;
            case "signin": phone.Answer("signin", rest); break;
            case "cancel": phone.Back(); break;
            case "calendar":
                foreach (var e in phone.Calendar) Console.WriteLine($"event {e["_id"]}: {e.GetValueOrDefault("title")} {DateTimeOffset.FromUnixTimeMilliseconds((long)e["dtstart"]).LocalDateTime:g} - {DateTimeOffset.FromUnixTimeMilliseconds((long)e["dtend"]).LocalDateTime:t}");
                break;
            case "log": phone.Log.ForEach(Console.WriteLine); break;
            case "start": phone.Launch(); break;
            case "quit": return;
            default: Console.WriteLine("Unknown command"); break;
        }
    }
    catch (Exception e) when (e is ArgumentException or IndexOutOfRangeException or FormatException or InvalidOperationException or KeyNotFoundException)
    {
        Console.WriteLine(e.Message);
    }
    Console.Write(phone.Screen());
}
