// Runs MoveLaschamps1b in the example host: one frame per line of standard input, one line printed a frame.
using System;

Scene scene = new Scene();
string line;
while (!scene.Quit && (line = Console.ReadLine()) != null)
{
    try
    {
        scene.Step(line);
    }
    catch (FormatException e)
    {
        Console.Error.WriteLine("bad input line: " + e.Message);
        return 2;
    }
    Console.WriteLine(scene.Report());
}
Console.WriteLine(scene.Quit ? "stopped: Application.Quit was called" : "stopped: end of input");
return 0;
