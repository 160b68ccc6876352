using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Game.Context;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Text helpers shared by the whole game: times, money, speeds, percentages, versions, seeds,
    /// and the highlight markup of localized texts.
    /// </summary>
    public static class StringUtils
    {
        private const string IconFont = "Font Awesome Pro-Solid-900 SDF";

        // [f85d] is an icon by its Font Awesome code, [~f555~] the same icon in the highlight
        // colour; any other [text] is highlighted text.
        private static readonly Regex HighlightPattern = new Regex(@"\[(~?)([^\[\]]+?)(~?)\]");
        private static readonly Regex IconCodePattern = new Regex("^[0-9a-fA-F]{4}$");

        private static readonly Dictionary<int, string> CachedNumbers = new Dictionary<int, string>();

        public static string ReplaceHighlight(this string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            Color? highlight = Ctx.Deps?.Colors != null ? Ctx.Deps.Colors.ContentHighlightColor : (Color?)null;
            return HighlightPattern.Replace(text, match =>
            {
                bool tilde = match.Groups[1].Value.Length > 0 && match.Groups[3].Value.Length > 0;
                string inner = match.Groups[2].Value;
                if (IconCodePattern.IsMatch(inner))
                {
                    string icon = $"<font=\"{IconFont}\">{char.ConvertFromUtf32(int.Parse(inner, NumberStyles.HexNumber))}</font>";
                    return tilde ? Colored(icon, highlight) : icon;
                }
                return Colored(match.Groups[1].Value + inner + match.Groups[3].Value, highlight);
            });
        }

        private static string Colored(string text, Color? color)
        {
            return color.HasValue ? $"<color=#{ColorUtility.ToHtmlStringRGB(color.Value)}>{text}</color>" : $"<b>{text}</b>";
        }

        public static bool IsNullEmptyOrWhiteSpace(this string text)
        {
            return string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// Trims white space and the invisible characters a text editor may leave in a level file
        /// (byte order mark, zero-width space).
        /// </summary>
        public static string TrimFull(this string text)
        {
            return text.Trim().Trim('\uFEFF', '\u200B').Trim();
        }

        // ------------------------------------ time ------------------------------------

        /// <summary>Clock time of day, e.g. 25:07:30 gives "01:07".</summary>
        public static string TimeHHMM(this TimeSpan time)
        {
            return $"{time.Hours:00}:{time.Minutes:00}";
        }

        /// <summary>Hours not wrapped at a day, e.g. 25:07:30 gives "25:07".</summary>
        public static string TimeHHFullMM(this TimeSpan time)
        {
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}";
        }

        /// <summary>A duration in hours, minutes and seconds, e.g. "01:02:03".</summary>
        public static string TimeHHMMSS(this TimeSpan time)
        {
            return $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
        }

        /// <summary>A duration in whole minutes and seconds, e.g. 1:02:03 gives "62:03".</summary>
        public static string TimeMMSS(this TimeSpan time)
        {
            return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}";
        }

        /// <summary>TimeMMSS with equal-width digits, so a running countdown does not jitter.</summary>
        public static string TimeMMSSMonospaced(this TimeSpan time)
        {
            return $"<mspace=0.6em>{TimeMMSS(time)}</mspace>";
        }

        /// <summary>TimeController.CeilToNextMinute in extension form: (time + offset) rounded up to a whole minute.</summary>
        public static TimeSpan CeilToNextMinute(this TimeSpan time, TimeSpan offset = default)
        {
            return Game.Time.TimeController.CeilToNextMinute(time, offset);
        }

        // ------------------------------------ numbers ------------------------------------

        public static string Money(this int amount)
        {
            return FormattingUtils.FormatMoneyAmount(amount);
        }

        public static string MoneyDelta(this int amount)
        {
            return FormattingUtils.FormatBalanceChange(amount);
        }

        public static string FormatBalanceChange(this int amount)
        {
            return FormattingUtils.FormatBalanceChange(amount);
        }

        public static string Score(this int score)
        {
            return FormattingUtils.FormatMoneyAmount(score);
        }

        public static string Money(this long amount)
        {
            return FormattingUtils.FormatMoneyAmount(amount);
        }

        public static string Score(this long score)
        {
            return FormattingUtils.FormatMoneyAmount(score);
        }

        /// <summary>Flag as the level text format writes it: "1" for true, "0" for false.</summary>
        public static string BoolToNumeric(this bool value)
        {
            return value ? "1" : "0";
        }

        public static string Kmph(this int speed)
        {
            return $"{speed} km/h";
        }

        public static string Kmph(this double speed)
        {
            return Kmph((int)Math.Round(speed));
        }

        /// <summary>The text of a small number, made once and then reused.</summary>
        public static string GetCachedNumber(int number)
        {
            if (!CachedNumbers.TryGetValue(number, out string text))
            {
                text = number.ToString(CultureInfo.InvariantCulture);
                CachedNumbers[number] = text;
            }
            return text;
        }

        /// <summary>The platform number as shown on boards and schedules.</summary>
        public static string GetPlatformNumber(this int platformNumber)
        {
            return GetCachedNumber(platformNumber);
        }

        public static string Percent(int done, int total)
        {
            return $"{MathUtils.Percent(done, total)}%";
        }

        public static string PercentCeiling100(int value, int max)
        {
            return $"{MathUtils.PercentCeiling100(value, max)}%";
        }

        /// <summary>Change from the earlier to the later value, e.g. 200 then 250 gives "+25%".</summary>
        public static string PercentualDelta(int earlier, int later)
        {
            if (earlier == 0)
            {
                return "-";
            }
            int delta = (int)MathUtils.Percent(later - earlier, Math.Abs(earlier));
            return FormattingUtils.FormatBalanceChange(delta) + "%";
        }

        /// <summary>
        /// The share of players ranked at or above the given rank, rounded up, e.g. rank 5 of 200
        /// gives "3%".
        /// </summary>
        public static string Percentile(int rank, int entryCount)
        {
            if (entryCount <= 0)
            {
                return "0%";
            }
            return $"{Mathf.CeilToInt(100f * rank / entryCount)}%";
        }

        // ------------------------------------ versions ------------------------------------

        /// <summary>
        /// Compares dotted versions part by part as numbers ("1.10.0" is newer than "1.9.2");
        /// missing parts count as 0 and a null version as the oldest.
        /// </summary>
        public static int CompareVersions(string version1, string version2)
        {
            int[] parts1 = VersionParts(version1);
            int[] parts2 = VersionParts(version2);
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                int part1 = i < parts1.Length ? parts1[i] : 0;
                int part2 = i < parts2.Length ? parts2[i] : 0;
                if (part1 != part2)
                {
                    return part1.CompareTo(part2);
                }
            }
            return 0;
        }

        private static int[] VersionParts(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return new int[0];
            }
            string[] texts = version.Trim().Split('.');
            var parts = new int[texts.Length];
            for (int i = 0; i < texts.Length; i++)
            {
                // Only the leading digits count, so "3b" is 3.
                Match digits = Regex.Match(texts[i], "^[0-9]+");
                parts[i] = digits.Success ? int.Parse(digits.Value, CultureInfo.InvariantCulture) : 0;
            }
            return parts;
        }

        /// <summary>"1.18.3" is stored as 1018003: three digits each for minor and patch.</summary>
        public static int VersionToInt(string version)
        {
            int[] parts = VersionParts(version);
            int major = parts.Length > 0 ? parts[0] : 0;
            int minor = parts.Length > 1 ? parts[1] : 0;
            int patch = parts.Length > 2 ? parts[2] : 0;
            return major * 1000000 + minor * 1000 + patch;
        }

        public static string IntToVersion(int version)
        {
            return $"{version / 1000000}.{version / 1000 % 1000}.{version % 1000}";
        }

        // ------------------------------------ levels and seeds ------------------------------------

        /// <summary>
        /// A level name fit for the level header and for file names: no line breaks, no '|' (the
        /// header's separator) and no characters a file name cannot hold.
        /// </summary>
        public static string SanitizeLevelName(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }
            var invalid = new HashSet<char>(Path.GetInvalidFileNameChars()) { '|', '\n', '\r', '\t' };
            var builder = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                if (!invalid.Contains(c) && !char.IsControl(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString().Trim();
        }

        /// <summary>A seed as eight hexadecimal digits, the form players type back in.</summary>
        public static string SeedToString(int seed)
        {
            return ((uint)seed).ToString("X8", CultureInfo.InvariantCulture);
        }

        public static bool StringToSeed(string text, out int seed)
        {
            seed = 0;
            if (text == null)
            {
                return false;
            }
            if (!uint.TryParse(text.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            seed = unchecked((int)value);
            return true;
        }

        /// <summary>The digits of a reporting number read as a number, e.g. "IC 512a" gives 512.</summary>
        public static int? NumberFromReportingNumber(string reportingNumber)
        {
            if (reportingNumber == null)
            {
                return null;
            }
            var digits = new StringBuilder();
            foreach (char c in reportingNumber)
            {
                if (c >= '0' && c <= '9')
                {
                    digits.Append(c);
                }
            }
            return int.TryParse(digits.ToString(), NumberStyles.None, CultureInfo.InvariantCulture, out int number) ? number : (int?)null;
        }

        public static byte[] SHA256Hash(string text)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(Encoding.UTF8.GetBytes(text));
        }
    }
}
