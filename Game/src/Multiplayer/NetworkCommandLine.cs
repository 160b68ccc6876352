/*
 * Builds a dictionary from the process command line: each argument starting with a dash,
 * lowercased, maps to the next argument. The value is null when there is no next argument or the
 * next one is itself a dash flag.
 */
using Game.Context;
using Mirror;
using Multiplayer.Commands;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Multiplayer
{
    public class NetworkCommandLine : MonoBehaviour
    {
        Dictionary<string, string> GetCommandlineArgs()
        {
            var parsedArgs = new Dictionary<string, string>();

            var args = Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i].ToLower();
                if (arg.StartsWith("-"))
                {
                    var value = i < args.Length - 1 ? args[i + 1].ToLower() : null;
                    value = value?.StartsWith("-") == true ? null : value;

                    // Dictionary.Add throws if the same flag appears twice, for example "-port 1
                    // -port 2".
                    parsedArgs.Add(arg, value);
                }
            }

            return parsedArgs;
        }
    }
}
