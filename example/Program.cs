// The start: builds the player's scene and plays it from the commands on standard input, one a line,
// printing what the player would see after each.
using System;

PlayerScene scene = new PlayerScene();
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length > 0)
    {
        Console.WriteLine(scene.Command(line));
    }
}
