/*
 * Maps an Office theme id to one of four theme names: 5, 3, 4 and 7 map to fixed names, 6 gives
 * White or Black depending on isLightMode, and any other id, including 0, gives White.
 */
namespace Act.Outlook.API.Services
{
    public static class Themes
    {
        public const string White 		= "White";
        public const string Black 		= "Black";
        public const string DarkGray 	= "DarkGray";
        public const string Colorful 	= "Colorful";

        public static string GetThemeName(int themeId, bool isLightMode)
        {
            switch (themeId)
            {
                case 5:
                    return White;
                case 3:
                    return DarkGray;
                case 4:
                    return Black;
                case 6:
                    return isLightMode ? White : Black;
                case 7:
                    return Colorful;
            }

            return White;
        }
    }
}
