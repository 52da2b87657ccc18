/*
 * Holds the app's named colour themes as a static lookup from theme name to a set of colour
 * strings. A theme is used by looking up its name in themesDictionary. NotifyManager, for example,
 * reads the tertiary colour of App.settings.customization.appTheme and parses it with
 * Color.FromHex. Colours stay as strings until the code that uses them parses them.
 */
namespace cymedor
{
    /// <summary>
    /// Contains only the static theme table, so nothing here needs an instance.
    /// </summary>
    public class Themes
    {
        /// <summary>
        /// Holds 21 themes, each keyed by the same string as its themeName. The collection
        /// initializer calls Add, so a repeated key makes the static initialization throw. The
        /// default comparer makes lookups case-sensitive, so "lilac" does not find "Lilac".
        /// readonly only stops the field from being reassigned; entries and their fields can still
        /// change at run time. Every value is "#" followed by six hex digits, with no alpha.
        /// </summary>
        public static readonly Dictionary<string, ThemeColors> themesDictionary = new Dictionary<string, ThemeColors>
        {
            {
                "Lilac", new ThemeColors
                {
                    themeName = "Lilac",
                    primary = "#9955d9",
                    secondary = "#DFD8F7",
                    tertiary = "#180B28",
                    halo = "#4a2969",
                }
            },
            {
                "Diamond", new ThemeColors
                {
                    themeName = "Diamond",
                    primary = "#07c5a2",
                    secondary = "#f4fefd",
                    tertiary = "#023129",
                    halo = "#02886f",
                }
            },
            {
                "Scarlet", new ThemeColors
                {
                    themeName = "Scarlet",
                    primary = "#f65151",
                    secondary = "#fef4f4",
                    tertiary = "#300303",
                    halo = "#923535",
                }
            },
            {
                "Convection", new ThemeColors
                {
                    themeName = "Convection",
                    primary = "#5f7adb",
                    secondary = "#a2b2ee",
                    tertiary = "#0e193e",
                    halo = "#3e5297",
                }
            },
            {
                "Amber", new ThemeColors
                {
                    themeName = "Amber",
                    primary = "#fab505",
                    secondary = "#fef8e6",
                    tertiary = "#322401",
                    halo = "#a67905",
                }
            },
            {
                "Sun", new ThemeColors
                {
                    themeName = "Sun",
                    primary = "#E64A19",
                    secondary = "#fadbd1",
                    tertiary = "#451608",
                    halo = "#7d2d13",
                }
            },
            {
                "Void", new ThemeColors
                {
                    themeName = "Void",
                    primary = "#455A64",
                    secondary = "#d2dbe0",
                    tertiary = "#151b1e",
                    halo = "#2f3d44",
                }
            },
            {
                "Teal", new ThemeColors
                {
                    themeName = "Teal",
                    primary = "#00796B",
                    secondary = "#ccfff9",
                    tertiary = "#00332d",
                    halo = "#015147",
                }
            },
            {
                "Choco", new ThemeColors
                {
                    themeName = "Choco",
                    primary = "#5D4037",
                    secondary = "#ece2df",
                    tertiary = "#201613",
                    halo = "#35241f",
                }
            },
            {
                "Cyan", new ThemeColors
                {
                    themeName = "Cyan",
                    primary = "#00BCD4",
                    secondary = "#b3f6ff",
                    tertiary = "#002d33",
                    halo = "#007e8e",
                }
            },
            {
                "Indigo", new ThemeColors
                {
                    themeName = "Indigo",
                    primary = "#3F51B5",
                    secondary = "#b3f6ff",
                    tertiary = "#0d1126",
                    halo = "#2f3b80",
                }
            },
            {
                "Sky", new ThemeColors
                {
                    themeName = "Sky",
                    primary = "#03A9F4",
                    secondary = "#b3e6fe",
                    tertiary = "#012332",
                    halo = "#0274a8",
                }
            },
            {
                "Tender", new ThemeColors
                {
                    themeName = "Tender",
                    primary = "#e893cf",
                    secondary = "#f6d5ec",
                    tertiary = "#2a0920",
                    halo = "#9f6c90",
                }
            },
            {
                "Pomade", new ThemeColors
                {
                    themeName = "Pomade",
                    primary = "#99627a",
                    secondary = "#e1d0d8",
                    tertiary = "#3e2832",
                    halo = "#614350",
                }
            },
            {
                "Sunset", new ThemeColors
                {
                    themeName = "Sunset",
                    primary = "#3D1766",
                    secondary = "#d8c1f1",
                    tertiary = "#250e3e",
                    halo = "#1d0a32",
                }
            },
            {
                "Velvet", new ThemeColors
                {
                    themeName = "Velvet",
                    primary = "#631f3a",
                    secondary = "#edc5d5",
                    tertiary = "#270c17",
                    halo = "#47162a",
                }
            },
            {
                "Noir", new ThemeColors
                {
                    themeName = "Noir",
                    primary = "#333333",
                    secondary = "#bfbfbf",
                    tertiary = "#000000",
                    halo = "#151515",
                }
            },
            {
                "Clear", new ThemeColors
                {
                    themeName = "Clear",
                    primary = "#cccccc",
                    secondary = "#777777",
                    tertiary = "#ffffff",
                    halo = "#868686",
                }
            },
            {
                "Success", new ThemeColors
                {
                    themeName = "Success",
                    primary = "#1da756",
                    secondary = "#bef4d4",
                    tertiary = "#0d120e",
                    halo = "#15783e",
                }
            },
            {
                "Horizon", new ThemeColors
                {
                    themeName = "Horizon",
                    primary = "#ffd369",
                    secondary = "#fff0cc",
                    tertiary = "#222831",
                    halo = "#ba9c54",
                }
            },
            {
                "Sahara", new ThemeColors
                {
                    themeName = "Sahara",
                    primary = "#f4694d",
                    secondary = "#1a212f",
                    tertiary = "#e9eff2",
                    halo = "#f8c5ba",
                }
            },
        };
    }

    /// <summary>
    /// A plain data holder with public mutable fields and no validation. A field left unset is
    /// null, and that null reaches whatever code reads it.
    /// </summary>
    public class ThemeColors
    {
        /// <summary>
        /// Repeats the dictionary key, but lookups go by the key, so the two must be kept equal by
        /// hand.
        /// </summary>
        public string themeName;
        public string primary;
        public string secondary;
        /// <summary>
        /// NotifyManager uses this colour as the notification panel background.
        /// </summary>
        public string tertiary;
        public string halo;
    }
}
