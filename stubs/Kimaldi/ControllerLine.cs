// Part of the stand-in for Kimaldi's SDK: reads one line from the controller and raises what it names.
using System;

namespace Kimaldi
{
    internal static class ControllerLine
    {
        internal static void Dispatch(string line, Action<string> onTrack, Action<byte, string, string> ansInputUART,
                                      Action<byte> onDigitalInput, Action ansHotReset, Action nodeTimeOut)
        {
            string[] words = line.TrimEnd('\r', '\n').Split(new[] { ' ' }, 2);
            try
            {
                switch (words[0])
                {
                    case "TRACK":
                        onTrack(words[1]);
                        break;
                    case "UART":
                        string[] uart = words[1].Split(new[] { ' ' }, 3);
                        ansInputUART(byte.Parse(uart[0]), uart[1], uart[2]);
                        break;
                    case "DIGITAL":
                        onDigitalInput(byte.Parse(words[1]));
                        break;
                    case "HOTRESET":
                        ansHotReset();
                        break;
                    case "TIMEOUT":
                        nodeTimeOut();
                        break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is IndexOutOfRangeException)
            {
                // a malformed line from the controller is passed over
            }
        }
    }
}
