// Stand-in for the Android device: starts the app as Android does and reads one device command a line from stdin (design.md) until EOF.
// Arguments: [device folder] [package files folder]; the device folder defaults to a new temporary one, the package files to the build output.
var device = new StandIn.Device(typeof(Gartetro.Native.MainApplication).Assembly, args.ElementAtOrDefault(0), args.ElementAtOrDefault(1));
while (Console.ReadLine() is { } line)
    device.Execute(line);
