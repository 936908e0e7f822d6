using System;
using UnityEngine;

/// <summary>
/// Starts the dune buggy scene, or the sphere buggy scene when the first argument is "sphere", and
/// runs a frame for each line of standard input until it ends or the game quits.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scene scene = (args.Length > 0 && args[0] == "sphere") ? Scene.SphereBuggy() : Scene.DuneBuggy();
        string line;
        while(!Application.isQuitting && null != (line = Console.ReadLine()))
        {
            Console.WriteLine(scene.Frame(line));
        }
    }
}
