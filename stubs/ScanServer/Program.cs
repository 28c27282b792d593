// Stand-in for the site's Scan Server, on 127.0.0.1 only: `ScanServer [port] [password]` (4321 and 12345 when not given).
// Each connection sends one message and gets one answer: PW| gets the password, BT1|..BT3| fire a trigger, a visitor
// record (initials;surname;id;date;registration;deviceName;deviceNo;serial;direction) is logged; anything else is an Error.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

int port = args.Length > 0 ? int.Parse(args[0]) : 4321;
string password = args.Length > 1 ? args[1] : "12345";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"Scan Server on 127.0.0.1:{port}");

while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(async () =>
    {
        using (client)
        {
            var stream = client.GetStream();
            var data = new byte[1024];
            int count = await stream.ReadAsync(data);
            if (count == 0)
                return;
            var message = Encoding.ASCII.GetString(data, 0, count);
            Console.WriteLine("<- " + message);
            var answer = Answer(message);
            Console.WriteLine("-> " + answer);
            await stream.WriteAsync(Encoding.ASCII.GetBytes(answer));
        }
    });
}

string Answer(string message)
{
    if (message == "PW|")
        return password;
    if (message is "BT1|" or "BT2|" or "BT3|")
        return $"Trigger {message[2]} fired";
    var fields = message.Split(';');
    if (fields.Length != 9)
        return "Error: unknown message";
    Console.WriteLine($"RECORD {(fields[8] == "1" ? "exit" : "entry")}: {fields[0]} {fields[1]}, ID {fields[2]}, {fields[3]}, registration {fields[4]}, device {fields[5]} ({fields[6]}, {fields[7]})");
    return $"{(fields[8] == "1" ? "EXIT" : "ENTRY")} {fields[1]} {fields[2]}";
}
