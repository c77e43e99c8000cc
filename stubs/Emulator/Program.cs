// Stand-in for the phone: starts PhotoWeather and runs one gesture a line from standard input.
// --proxy URL is the phone's network proxy, e.g. the Yahoo stand-in.
using System;
using System.Linq;
using Emulator;

var proxy = args.SkipWhile(a => a != "--proxy").Skip(1).FirstOrDefault();
var phone = new Phone(Console.Out, proxy);
phone.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (!phone.Do(line))
        return;
}
phone.Close();
