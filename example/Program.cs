using System;
using System.IO;
using System.Linq;

/// <summary>
/// Builds the level file named by the first argument and plays the commands read from standard
/// input, one a line (# starts a comment). Every message the hub delivers is printed as it goes.
/// </summary>
public class Program
{
    public static void Main(string[] args)
    {
        SceneBuilder.Build(File.ReadAllLines(args[0]));
        foreach (MessageType type in Enum.GetValues(typeof(MessageType)))
        {
            MessageHub.StartListening(type, message => Console.WriteLine("  " + message.type + " " + Show(message.data)));
        }
        Console.WriteLine(Commands.Run("wait " + Commands.settleTime));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            Console.WriteLine(Commands.Run(line));
        }
    }

    private static string Show(object data)
    {
        if (data == null || data is UnityEngine.Object || data.GetType().IsValueType)
        {
            return data + "";
        }
        return string.Join(", ", data.GetType().GetFields().Select(field => field.Name + " " + field.GetValue(data)));
    }
}
