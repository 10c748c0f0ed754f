/*
 * Supplies environment facts used for registry lookups and localisation. Is64BitSystem probes the
 * file system, and Set64BitPath turns its answer into a registry path segment. UILanguage reads a
 * language tag from a registry value under that segment, falling back to the current UI culture
 * mapped onto a fixed list of tags. MappedLanguageCode reduces the chosen tag to a two-letter code
 * or a Chinese script code. Nothing is cached, so each property read repeats the file check and
 * the registry read.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace HPSACommand
{
    internal class CommonUtil
    {
        /// <summary>
        /// Decide if the OS is 64 bit
        /// </summary>
        public static bool Is64BitSystem()
        {
            // 64-bit detection relies on a SysWOW64 file existing on the system drive, not on
            // process or OS flags.
            // The separator keeps GetPathRoot from throwing where SystemDirectory is empty (Mono).
            string sysWow64NotepadPath = Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar) + @"windows\syswow64\notepad.exe";

            // The result reflects only whether that one file is present at the system drive root's
            // Windows folder.
            return File.Exists(sysWow64NotepadPath);
        }

        /// <summary>
        /// Per OS type (32/64), the registry path of HPSA will be different
        /// </summary>
        public static string Set64BitPath()
        {
            // The trailing backslash lets callers concatenate directly: "Software\\" + segment +
            // key gives "Software\\Wow6432Node\\..." when the file exists and "Software\\..."
            // otherwise.
            if (!Is64BitSystem()) { return string.Empty; }
            else { return "Wow6432Node\\"; }
        }

        /// <summary>
        /// 2 char language code from the UI language;
        /// zh-hans or zh-hant for Chinese regions
        /// </summary>
        internal static string MappedLanguageCode
        {
            get
            {
                // UILanguage always yields a five-character tag, so both Substring calls stay in
                // range. For example, "zh-TW" gives language "zh" and region "tw".
                string languageCode = UILanguage.Substring(0, 2).ToLowerInvariant();
                string region = UILanguage.Substring(3).ToLowerInvariant();
                string mappedLanguageCode = languageCode;
                // Only the region selects a Chinese variant, so any tag whose region is cn, tw or
                // hk maps to a Chinese code. For example, "zh-TW" and "en-HK" both give "zh-hant",
                // while "de-DE" gives "de".
                switch (region)
                {
                    case "cn":
                        mappedLanguageCode = "zh-hans";
                        break;
                    case "tw":
                        mappedLanguageCode = "zh-hant";
                        break;
                    case "hk":
                        mappedLanguageCode = "zh-hant";
                        break;
                    default:
                        break;
                }

                return mappedLanguageCode;
            }
        }

        /// <summary>
        /// UILanguage
        /// </summary>
        public static string UILanguage
        {
            get
            {
                try
                {
                    using RegistryKey hphcRegistry = Registry.LocalMachine.OpenSubKey("Software\\" + Set64BitPath() + @"IXVEVO\HPActiveSupport\HPHC");
                    // If the key is missing, OpenSubKey returns null and this line throws into the
                    // catch below, which falls back to the thread culture. A missing value becomes
                    // "" through the default argument.
                    string lang = hphcRegistry.GetValue("Lang", "").ToString();

                    //Match Lang code with this format [A-Za-z0-9]{2}-[A-Za-z0-9]{2}
                    Regex expx = new Regex(@"[a-zA-Z0-9]{2}-[a-zA-Z0-9]{2}");

                    //if not found lang from registry, or not match the format, we get it from thread
                    if (lang.Length != 5 || !expx.IsMatch(lang))
                    {
                        lang = UILanguageFromThread;
                    }

                    return lang;
                }
                catch
                {
                    return UILanguageFromThread;
                }
            }
        }

        /// <summary>
        /// UILanguageFromThread
        /// </summary>
        private static string UILanguageFromThread
        {
            get
            {
                // The name is lower-cased, and only its first two letters choose the tag, except
                // for pt and zh, which also check the full name. For example, "pt-br" gives
                // "pt-BR", "pt-ao" gives "pt-PT" and "zh-sg" gives "zh-CN". Languages not listed,
                // and the invariant culture with its empty name, give "en-US".
                string systemLang = CultureInfo.CurrentUICulture.Name.ToLowerInvariant();
                if (!string.IsNullOrEmpty(systemLang))
                {
                    switch (systemLang.Substring(0, 2))
                    {
                        case "ar":
                            return "ar-SA";
                        case "bg":
                            return "bg-BG";
                        // Catalan, Galician and Basque all map to the Spanish tag, just as no and
                        // nn map to nb-NO further down.
                        case "ca":
                            return "es-ES";
                        case "gl":
                            return "es-ES";
                        case "eu":
                            return "es-ES";
                        case "pt":
                            if (systemLang == "pt-br")
                                return "pt-BR";
                            else
                                return "pt-PT";
                        case "cs":
                            return "cs-CZ";
                        case "da":
                            return "da-DK";
                        case "et":
                            return "et-EE";
                        case "nl":
                            return "nl-NL";
                        case "en":
                            return "en-US";
                        case "fi":
                            return "fi-FI";
                        case "fr":
                            return "fr-FR";
                        case "de":
                            return "de-DE";
                        case "el":
                            return "el-GR";
                        case "he":
                            return "he-IL";
                        case "hr":
                            return "hr-HR";
                        case "hu":
                            return "hu-HU";
                        case "it":
                            return "it-IT";
                        case "ja":
                            return "ja-JP";
                        case "ko":
                            return "ko-KR";
                        case "lt":
                            return "lt-LT";
                        case "lv":
                            return "lv-LV";
                        case "nb":
                            return "nb-NO";
                        case "no":
                            return "nb-NO";
                        case "nn":
                            return "nb-NO";
                        case "pl":
                            return "pl-PL";
                        case "ro":
                            return "ro-RO";
                        case "ru":
                            return "ru-RU";
                        case "sk":
                            return "sk-SK";
                        case "sl":
                            return "sl-SI";
                        case "sr":
                            return "sr-BA";
                        case "zh":
                            if (systemLang == "zh-cn")
                                return "zh-CN";
                            else if (systemLang == "zh-hk")
                                return "zh-HK";
                            else if (systemLang == "zh-tw")
                                return "zh-TW";
                            else
                                return "zh-CN";
                        case "es":
                            return "es-ES";
                        case "sv":
                            return "sv-SE";
                        case "th":
                            return "th-TH";
                        case "tr":
                            return "tr-TR";
                        case "uk":
                            return "uk-UA";
                        default:
                            return "en-US";
                    }
                }
                else
                {
                    return "en-US";
                }
            }
        }
    }
}
