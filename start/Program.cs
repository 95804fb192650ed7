// The start: one console program that plays the engine's part. It builds the scene, runs the
// frames in real time, and reads typed commands in place of the mouse and keyboard, printing the
// screen after each; the end of input or Quit ends it.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{

    public static void Main()
    {

        GameScene theScene = new GameScene();
        Console.Write(theScene.Screen());

        BlockingCollection<string> theLines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string theLine;
            while (null != (theLine = Console.ReadLine())) theLines.Add(theLine);
            theLines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!EngineLoop.isQuitting && !theLines.IsCompleted)
        {
            if (theLines.TryTake(out string theLine, 10))
            {
                Console.WriteLine("> " + theLine);
                Console.Write(theScene.Command(theLine));
            }
            else
            {
                EngineLoop.Frame();
            }
        }

    }

}
