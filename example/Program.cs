/*
 * Runs one command against the game's server from the command line. The first argument is the
 * server URL given to NetManager.Init, and the second picks which NetManager call to make. Init
 * runs before any call. Each call reports its answer through a callback, mostly Print. Progress
 * text is encrypted with Converter and sent as Base64, and load undoes both steps.
 */
using System;
using System.IO;
using Solrenix.Net;
using UnityEngine;

namespace Solrenix.Example
{
    /// <summary>
    /// Does the host's part: initializes NetManager and makes one call to the game's server
    /// </summary>
    class Program
    {
        const string _usage = "Usage: Example <server URL> save <text> | load | bonuses | resetbonuses | version <os> | upload <picture file>";

        static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(_usage);
                return;
            }

            NetManager.Init(args[0]);

            switch (args[1])
            {
                case "save":
                    NetManager.SaveProgress(System.Convert.ToBase64String(Converter.Converter.Encrypt(args[2])), Print);
                    break;
                case "load":
                    NetManager.LoadProgress(response =>
                    {
                        Print(response);
                        // The text is decoded only when the call succeeded and returned something,
                        // since an error or empty answer holds no saved progress.
                        if (response.ResponseType == NetResponseType.Ok && response.Text != "")
                            Console.WriteLine("progress: " + Converter.Converter.Decrypt(System.Convert.FromBase64String(response.Text)));
                    });
                    break;
                case "bonuses":
                    NetManager.GetBonuses(Print);
                    break;
                case "resetbonuses":
                    NetManager.ResetBonuses(Print);
                    break;
                case "version":
                    NetManager.CheckVersion(args[2], Print);
                    break;
                case "upload":
                    // The 1×1 size is only a start: LoadImage replaces the contents with the
                    // decoded picture at that picture's own size.
                    Texture2D texture = new Texture2D(1, 1);
                    texture.LoadImage(File.ReadAllBytes(args[2]));
                    NetManager.UploadScreenshot(texture, Print);
                    break;
                default:
                    Console.WriteLine(_usage);
                    break;
            }
        }

        static void Print(NetResponse response)
        {
            // Prints the answer's type, error and raw text, then each key=value pair that
            // ParseServerResponse finds in the text.
            Console.WriteLine(response.ResponseType + ", " + response.ErrorType + ": " + response.Text);
            foreach (var pair in NetManager.ParseServerResponse(response.Text))
                Console.WriteLine(pair.Key + " = " + pair.Value);
        }
    }
}
