// Stand-in for an Android phone on the console: creates the device on a folder (the argument, default
// "device"), installs the app, launches its MainLauncher activity, then reads commands from standard input
// until "quit" or the end of the input.
using System;

var device = new Android.StandIn.Device(args.Length > 0 ? args[0] : "device", typeof(AndroidUpdater.MainActivity).Assembly, Console.Out);
device.Launch();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    device.Run(line);
