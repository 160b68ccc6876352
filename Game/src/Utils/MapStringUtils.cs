/*
 * Converts levels to and from shareable map strings. LevelToMapString encodes the stored save for
 * a level as '=' plus Base64. MapStringToLevel reads either that form, rebuilding the level from
 * the save's LevelString, or Base64 gzip of UTF-8 level text; both paths parse through the level
 * codec.
 */
using System;
using System.IO;
using System.IO.Compression;
using Game;
using Game.Level;
using MessagePack;
using UnityEngine;
using static System.Text.Encoding;
using MemoryStream = System.IO.MemoryStream;
using Convert = System.Convert;

namespace Utils
{
    public static class MapStringUtils
    {
        public static string LevelToMapString(LevelDefinition levelDefinition)
        {
            var savedMapContent = Game.Context.Ctx.Deps.StorageController.GetSavedMapContent(levelDefinition);
            // Null when nothing is stored for this level.
            if (savedMapContent == null)  return null;
            // A leading '=' marks a MessagePack-serialized saved game; strings without it are
            // treated as gzip-compressed level text.
            return "=" + Convert.ToBase64String(savedMapContent);
        }

        public static Level MapStringToLevel(this string mapString)
        {
            try
            {
                if (mapString.StartsWith("="))
                {
                    // Strips the '=' marker before Base64 decoding.
                    mapString = mapString.Substring(1, mapString.Length - 1);
                    var savedGame = MessagePackSerializer.Deserialize<SavedGame>(Convert.FromBase64String(mapString), StorageController.MessagePackOptions);
                    var level = Game.LevelStorage.Codec.ParseLevel(savedGame.LevelString);
                    // The save is attached so callers get the saved state along with the parsed
                    // level.
                    level.SavedMap = savedGame;
                    return level;
                } 
                using MemoryStream mapStringMemoryStream = new MemoryStream(Convert.FromBase64String(mapString));
                using MemoryStream levelStringMemoryStream = new MemoryStream();
                using (GZipStream gzipStream = new GZipStream(mapStringMemoryStream, CompressionMode.Decompress))
                {
                    // After CopyTo the buffer holds all of the decompressed UTF-8 text.
                    gzipStream.CopyTo(levelStringMemoryStream);
                }
                var levelString = UTF8.GetString(levelStringMemoryStream.ToArray());
                var parsedLevel = Game.LevelStorage.Codec.ParseLevel(levelString);
                // MapString keeps the decompressed level text, not the Base64 input.
                parsedLevel.MapString = levelString;
                return parsedLevel;
            }
            catch (Exception exception) when (exception is IOException or FormatException)
            {
                Debug.LogError("Cannot decompress");
            }
            return null;
        }
    }
}
