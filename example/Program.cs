/*
 * Prints the first screen, then one reply per typed command until quit or end of input.
 */
using System;

Host host = new Host();
Console.WriteLine(host.Screen());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine(host.Command(line));
}
