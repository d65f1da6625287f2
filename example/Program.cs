// Plays the host program: starts the monitor through owl.Bridge, then asks it as a host does.
using System;
using owl;

Console.WriteLine("init " + Bridge.init(""));
Bridge bridge = new Bridge();
Console.WriteLine("available " + bridge.available());
Console.WriteLine("query " + bridge.query());
