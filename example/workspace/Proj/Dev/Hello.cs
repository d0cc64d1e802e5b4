/// <summary>
/// The workspace's local copy of $/Proj/Dev/Hello.cs, which Compare diffs versions against.
/// </summary>
class Hello
{
    static void Main() { System.Console.WriteLine("Hello, local world"); }
}
